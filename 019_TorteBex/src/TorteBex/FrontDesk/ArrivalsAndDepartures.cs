/*
 * Builds the Arrivals and Departures report as a spreadsheet and converts it to a ReportModel.
 * ArrivalsAndDeparturesReport writes up to two sections, one for arrivals and one for departures.
 * Each section has a bold title, a header row from printHouseListHeader and data rows from
 * getReservations, which queries reservations for the date range and lays out one block per
 * reservation. printHouseListHeader and getReservations share the cursor fields mRow and mCol, and
 * both consult the same ArrivalDepartStruct flags, so their column orders must stay in step.
 * getAccomAmountSum, with the query text from getAccomAmountSumSQLStr, sums transaction amounts
 * for the optional accommodation value columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using TorteBex.ReportConverter;
using BelraBex;
using static DatabaseHandlers.DatabaseHandler;
using static BelraBex.DBUtils;
using static BelraBex.SdhProduct;
using static BelraBex.SdhReservation;
using static BelraBex.GarletorAccount;
using static BelraBex.SdlCache;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Stateful report builder: the sheet, the row and column cursor and the running totals live in
    /// instance fields, so one instance should produce one report at a time.
    /// </summary>
    public class ArrivalsAndDepartures
    {
        /// <summary>
        /// Running totals for the current section; getReservations resets all three at its start,
        /// so arrivals and departures are totalled separately.
        /// </summary>
        private int tmpNights;
        private int tmpAdults;
        private int tmpChildren;

        /// <summary>
        /// Sheet being built; ArrivalsAndDeparturesReport creates a new one on each call and passes
        /// it to the converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Cursor shared by the header and row writers: mCol is the next column to write (1-based),
        /// mRow the current row.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Row and column where the totals line is anchored; getReservations sets them on each
        /// reservation, so after the loop they refer to the last one written.
        /// </summary>
        private int lastRow;
        private int lastCol;

        /// <summary>
        /// Writes the Arrivals section when pArrival is set and the Departures section when
        /// pDeparture is set, in that order, then converts the sheet together with the header text
        /// and description lines. Both sections call getReservations with pIsActive true. If
        /// neither flag is set, the sheet holds no rows and only the description is converted.
        /// </summary>
        public async Task<ReportModel> ArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate,
            bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
        {
            List<string> description = new List<string>();
            string header = "Arrivals and Departures";

            description.Add("This report generates a list of all reservations where the arrival or departure date falls on or between the user specified time period.");
            description.Add("If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.");
            description.Add("User is given the option of displaying further additional columns.");

            // The date range only appears in the description when the Accom Value column is
            // requested, because only that column depends on the report range.
            if (pArrivalDepartStruct.AccomVal)
            {
                description.Add("The \"Accom Value\" column includes accommodation values for " + pStartDate.ToString("dd/MM/yyyy") + " to  " + pEndDate.ToString("dd/MM/yyyy"));
            }

            // A fresh sheet per call, but mRow is not reset here; for a new instance it starts at
            // 0, so the increment below places the first section title on row 1.
            mExcelView = new ClosedXML("Arrivals and Departures");

            string qryStr = "";
            string orderBy = "";

            mRow++;
            mCol = 1;

            // The arrival filter keeps reservations whose DateArrival lies between @Date1 and
            // @Date2, both bounds inclusive; getReservations binds those parameters from the
            // report dates.
            if (pArrival)
            {
                qryStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" +
                         5;

                // With the status check ticked, arrivals are further limited to status IDs below
                // 2, while departures below use status ID equal to 2.
                if (pCheckResStatus)
                    qryStr += " AND SdReservations.ReservationStatusID<" + 2;

                // Arrivals sort by arrival date, then group reservation, then product display
                // sequence, then departure date, so reservations in the same group stay together
                // on each day.
                orderBy = " Order By SdReservations.DateArrival,SdReservations.Group_ReservationID,SdlProducts.DispSequence,SdReservations.DateDepart";
                // The title row is bolded before writing, then mRow advances so the header lands
                // on the next row.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, "Arrivals");
                // The header must be written before getReservations, because its column count and
                // order define where each data value goes.
                printHouseListHeader(pArrivalDepartStruct);
                // After this returns, mRow points past the data and, if there were rows, past the
                // totals row; the extra increment leaves a blank row before the next section.
                await getReservations(pStartDate, pEndDate, true, qryStr, orderBy, pArrivalDepartStruct);
                mRow++;
                mCol = 1;
            }

            if (pDeparture)
            {
                qryStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" +
                         5;

                // Departures are narrowed to status ID 2 exactly when the status check is ticked.
                if (pCheckResStatus)
                    qryStr += " AND SdReservations.ReservationStatusID=" + 2;

                // Departures sort only by departure date and product display sequence.
                orderBy = " Order By SdReservations.DateDepart,SdlProducts.DispSequence";
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, "Departures");
                printHouseListHeader(pArrivalDepartStruct);
                await getReservations(pStartDate, pEndDate, true, qryStr, orderBy, pArrivalDepartStruct);
                mRow++;
                mCol = 1;
            }

            // The converter receives the same header, description and report dates used above.
            ReportModel report = Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
            return report;
        }

        private async Task getReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr, ArrivalDepartStruct pArrivalDepartStruct)
        {
            bool found = false;
            // Resetting the totals here is what keeps each section's totals independent.
            tmpNights = 0;
            tmpAdults = tmpChildren = 0;
            mCol = 1;

            // Result columns are read by position below, so the order of this select list is a
            // contract: 0 ReservationID, 1 ProductID, 3 and 4 arrival and departure, 5 to 8 adults
            // and three child counts, 9 and 10 time of arrival and departure, 11 rate, 12 and 13
            // account IDs, 14 group name, 16 to 19 user and text fields, 20 remarks, 21 and 22
            // balances, 23 employee, 24 status, 25 market category, 26 reason, 29 created date.
            // Inserting or reordering a column shifts every later index read.
            string qryStr = "SELECT SdReservations.ReservationID,SdReservations.ProductID,SdReservations.ContactID,SdReservations.DateArrival,SdReservations.DateDepart," +
                            "SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,CASE WHEN Is24Hours=" + SQLBoolean(true) + " THEN ETA ELSE SdReservations.StartTime END," +
                            "CASE WHEN Is24Hours=" + SQLBoolean(true) + " THEN ETD ELSE SdReservations.EndTime END,SdReservations.RateNameID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.GroupName," +
                            "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") +
                            " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " +
                            SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") +
                            ".ContactID = SdReservations.ContactID) )AS Country, SdReservations.UserField1," +
                            "(SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID),SdReservations.UserField3," +
                            "(Select TOP 1 Postings from SdlProducts WITH (NOLOCK) where SdlProducts.ProductID = SdReservations.ProductID)," +
                            "(case when IsConfRoom = 1 then(select remarks from SdReservations R1 where R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end),BalanceGuest AS gbalance,BalanceCompany AS cbalance," +
                            "(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp," +
                            "(SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID " +
                            "AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus, (SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID " +
                            "AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat,(SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason," +
                            "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                            "(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID" +
                            " NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + SQLBoolean(false) + " OR NoShow =" + SQLBoolean(true) + ")), SdReservations.DateCreated, " +
                            "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") +
                            " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                            " (SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") +
                            ".ContactID = SdReservations.ContactID), " +
                            " (Select Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID), " +
                            "(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID) FROM SdReservations WITH (NOLOCK) " +
                            " LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID " +
                            "WHERE " +
                            " SdReservations.IsActive= " + SQLBoolean(pIsActive) + " AND SdReservations.NoShow= " + SQLBoolean(false) + " AND SdReservations.VenueID= " + ActiveVenue.VenueID +
                            " AND SdReservations.ReservationStatusID<>" + 5 + " AND SdReservations.ProductID IS NOT NULL" +
                            pWhereStr + pOrderByStr;
            // The dates are bound as DateTime parameters with their time part removed, so the
            // range runs from midnight of the start day to midnight of the end day, both
            // inclusive.
            List<DBParam> myDBParamList = new List<DBParam>();
            DBParam myDBParam = new DBParam();
            myDBParam.Name = "@Date1";
            myDBParam.DBType = DbType.DateTime;
            myDBParam.Value = pDate1.Date;
            myDBParamList.Add(myDBParam);

            myDBParam = new DBParam();
            myDBParam.Name = "@Date2";
            myDBParam.DBType = DbType.DateTime;
            myDBParam.Value = pDate2.Date;
            myDBParamList.Add(myDBParam);

            // The whole result set is loaded into a DataTable before any rows are written.
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qryStr, myDBParamList));

            // found records whether any row came back, so the totals line is written only for
            // non-empty sections.
            foreach (DataRow D in dt.Rows)
            {
                found = true;
                int lntResID = SQLObjectGetId(D[0]);
                // Text wrapping is set on the first row of the block only; contact rows below it
                // keep their default.
                mExcelView.setRowWrapText(mRow);
                int tmpRow1, tmpRow;

                // Optional leading columns shift everything after them, which is why every later
                // write uses mCol++ instead of fixed column numbers.
                if (pArrivalDepartStruct.Folio)
                    mExcelView.setCellValue(mRow, mCol++, lntResID);

                if (pArrivalDepartStruct.RoomName)
                    mExcelView.setCellValue(mRow, mCol++, GetProductName(SQLObjectGetId(D[1])));

                // The description column is always written; its product ID comes from result
                // column 1.
                mExcelView.setCellValue(mRow, mCol++, GetProductDescription(SQLObjectGetId(D[1])));
                // tmpRow walks down the block, one row per contact, starting on the reservation's
                // own row.
                tmpRow = mRow;

                // The four contact columns (guest, mobile, home phone, first car registration) are
                // forced to text format, so numbers such as phone numbers are not turned into
                // numeric values.
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFormatText(mCol + 1);
                mExcelView.setColFormatText(mCol + 2);
                mExcelView.setColFormatText(mCol + 3);

                // One GuestInfo per guest on the reservation; the contact count sets the block's
                // height.
                List<GuestInfo> contacts = await GetContactsArray(lntResID);

                foreach (GuestInfo myContact in contacts)
                {
                    mExcelView.setCellValue(tmpRow, mCol, myContact.Name);
                    mExcelView.setCellValue(tmpRow, mCol + 1, myContact.Cell);
                    mExcelView.setCellValue(tmpRow, mCol + 2, myContact.Tel);
                    mExcelView.setCellValue(tmpRow, mCol + 3, myContact.CarReg1No);
                    tmpRow++;
                }

                // The four contact columns are passed over in one step, because the loop above
                // wrote them at mCol to mCol + 3 without moving mCol.
                mCol++;
                mCol++;
                mCol++;
                mCol++;
                // tmpRow is now the row below the last contact, for example mRow + 2 for two
                // guests; it is saved because tmpRow is reused for the Visits and contact-detail
                // loops.
                tmpRow1 = tmpRow;

                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(D[29]).ToString("dd/MM/yyyy")); // Created Date
                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(D[3]).ToString("dd/MM/yyyy")); // Arrival
                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(D[4]).ToString("dd/MM/yyyy")); // Departure
                // Nights is the whole-day difference of the date parts, for example arrival on the
                // 3rd and departure on the 5th of the same month gives 2. Only the date part
                // counts, so arrival and departure times never add a partial night.
                int dys = (SQLObjectGetDateTime(D[4]).Date - SQLObjectGetDateTime(D[3]).Date).Days;
                tmpNights += dys;
                mExcelView.setCellValue(mRow, mCol++, dys); // Nights
                mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(D[5])); // Adults
                // lastRow is the row below this block, and lastCol is the Adults column, since
                // mCol has already moved past it. The totals are later written relative to these
                // two values.
                lastRow = tmpRow1;
                lastCol = mCol - 1;

                // Children is the sum of the three child count columns, and the same sum is added
                // to the section total.
                mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(D[6]) + Convert.ToInt16(D[7]) + Convert.ToInt16(D[8])); //Children 
                tmpAdults += Convert.ToInt16(D[5]);
                tmpChildren += Convert.ToInt16(D[6]) + Convert.ToInt16(D[7]) + Convert.ToInt16(D[8]);

                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[26])); //Reason
                // Visits is written per contact, one row each, in the column after Reason.
                tmpRow = mRow;

                foreach (GuestInfo gi in contacts)
                {
                    mExcelView.setCellValue(tmpRow, mCol, gi.Visits);
                    tmpRow++;
                }

                mCol++;

                // ETA and ETD cells are set to text before writing, so time strings are kept as
                // written.
                if (pArrivalDepartStruct.Eta)
                {
                    mExcelView.setCellFormatText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[9]).Trim()); // ETA
                }

                if (pArrivalDepartStruct.Etd)
                {
                    mExcelView.setCellFormatText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[10]).Trim()); // ETD
                }

                // Rate names are looked up in the in-memory RateNames list, not in the query.
                if (pArrivalDepartStruct.RateSelect)
                    mExcelView.setCellValue(mRow, mCol++, getRateName(SQLObjectGetId(D[11]))); // RoomRate

                decimal amount;

                // The column index is reserved before the await, so mCol has already moved on
                // while the sum is fetched. The amount is written as a two-decimal string.
                if (pArrivalDepartStruct.AccomVal)
                {
                    int tmpcol = mCol++;
                    // Accom Value uses the report range, so it covers only the part of the stay
                    // that falls between the report start and end dates.
                    amount = await getAccomAmountSum(pDate1, pDate2, " AND SdTransactions.ReservationID = " + SQLObjectGetId(D[0]) +
                                                                     " AND SdTransactions.ProductID= " + SQLObjectGetId(D[1]), true);
                    mExcelView.setCellValue(mRow, tmpcol, amount.ToString("0.00")); // Accom Val
                }

                if (pArrivalDepartStruct.TotalAccomVal)
                {
                    int tmpcol = mCol++;
                    // Total Accom uses the reservation's own arrival and departure dates, so it
                    // covers the whole stay whatever the report range.
                    amount = await getAccomAmountSum(SQLObjectGetDateTime(D[3]), SQLObjectGetDateTime(D[4]), " AND SdTransactions.ReservationID = " + SQLObjectGetId(D[0]) +
                                                                                                             " AND SdTransactions.ProductID= " + SQLObjectGetId(D[1]), true);
                    mExcelView.setCellValue(mRow, tmpcol, amount.ToString("0.00")); // Total Accom
                }

                if (pArrivalDepartStruct.BookedBy)
                {
                    // An ID of -1 or less prints "Guest" with no name lookup; otherwise the
                    // account name is fetched. Pay Responsibility below follows the same rule with
                    // result column 13.
                    if (SQLObjectGetId(D[12]) <= -1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Guest"); // Booked By
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, await GetName(SQLObjectGetId(D[12]))); // Booked By
                    }
                }

                if (pArrivalDepartStruct.PayResp)
                {
                    if (SQLObjectGetId(D[13]) <= -1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Guest"); // Pay Resp.
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, await GetName(SQLObjectGetId(D[13]))); // Pay Resp.
                    }
                }

                if (pArrivalDepartStruct.GroupName)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[14]).Trim()); // Group Name

                // The reservation text columns read result columns 25, 16, 17 and 18 in that
                // order, and their headers come from the active venue's ReservationText1 to
                // ReservationText4 labels.
                if (pArrivalDepartStruct.ResText1)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[25]).Trim());

                if (pArrivalDepartStruct.ResText2)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[16]).Trim());

                if (pArrivalDepartStruct.ResText3)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[17]).Trim());

                if (pArrivalDepartStruct.ResText4)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[18]));

                // Tel. Ext. reads result column 19, the Postings value of the reservation's
                // product.
                if (pArrivalDepartStruct.TelExtension)
                {
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[19]).Trim());
                }

                if (pArrivalDepartStruct.RespEmployee)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[23]).Trim());

                if (pArrivalDepartStruct.Status)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[24]).Trim());

                // For conference room reservations, result column 20 holds the remarks of the
                // matching conference reservation that shares its Conf_ReservationID; for other
                // reservations it holds the reservation's own remarks.
                if (pArrivalDepartStruct.Remarks)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[20]).Trim());

                // The balances are written as decimals into columns the header formats as
                // currency.
                if (pArrivalDepartStruct.GuestBalance)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(D[21]));

                if (pArrivalDepartStruct.CompanyBalance)
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(D[22]));

                // Per-contact detail columns start at mCol, after all the per-reservation columns,
                // and stack down one row per contact like the guest columns.
                tmpRow = mRow;

                foreach (GuestInfo myContact in contacts)
                {
                    // tmpCol restarts at mCol for each contact so every contact's details line up
                    // in the same columns; mCol itself is never advanced by this loop.
                    int tmpCol = mCol;

                    if (pArrivalDepartStruct.ContactText1)
                        mExcelView.setCellValue(tmpRow, tmpCol++, myContact.ContactText1);

                    if (pArrivalDepartStruct.ContactText2)
                        mExcelView.setCellValue(tmpRow, tmpCol++, myContact.ContactText2);

                    if (pArrivalDepartStruct.CarRegNo2)
                        mExcelView.setCellValue(tmpRow, tmpCol++, myContact.CarReg2No);

                    if (pArrivalDepartStruct.Nationality)
                        mExcelView.setCellValue(tmpRow, tmpCol++, myContact.Nationality);

                    if (pArrivalDepartStruct.Email)
                        mExcelView.setCellValue(tmpRow, tmpCol++, myContact.Email);

                    // ID and passport cells are set to text before writing, so long digit strings
                    // are not converted to numbers.
                    if (pArrivalDepartStruct.Id)
                    {
                        mExcelView.setCellFormatText(tmpRow, tmpCol);
                        mExcelView.setCellValue(tmpRow, tmpCol++, myContact.IDNumber);
                    }

                    if (pArrivalDepartStruct.Passport)
                    {
                        mExcelView.setCellFormatText(tmpRow, tmpCol);
                        mExcelView.setCellValue(tmpRow, tmpCol++, myContact.Passport);
                    }

                    // Only non-empty parts are kept, so no blank segments appear. For example,
                    // with street, city and code present and province empty, the cell reads
                    // "street | city | code".
                    if (pArrivalDepartStruct.ResidentialAdd)
                    {
                        var addressComponents = new List<string>();
                        if (!string.IsNullOrEmpty(myContact.AddressHomeAddress))
                            addressComponents.Add(myContact.AddressHomeAddress);
                        if (!string.IsNullOrEmpty(myContact.AddressHomeCity))
                            addressComponents.Add(myContact.AddressHomeCity);
                        if (!string.IsNullOrEmpty(myContact.AddressHomeProv))
                            addressComponents.Add(myContact.AddressHomeProv);
                        if (!string.IsNullOrEmpty(myContact.AddressHomeCode))
                            addressComponents.Add(myContact.AddressHomeCode);

                        mExcelView.setCellValue(tmpRow, tmpCol++, string.Join(" | ", addressComponents));
                    }
                    tmpRow++;
                }
                // The next reservation starts on the row below this block's contacts, and column
                // 1.
                mRow = tmpRow1;
                mCol = 1;
            }

            // Using lastCol as the Adults column, "Totals:" goes in the Departure column and the
            // sums in Nights, Adults and Children. For example, with Folio and Product off, Adults
            // is column 10, so the label lands in column 8 and the children total in column 11.
            if (found)
            {
                mExcelView.setRowFontBold(lastRow);
                mExcelView.setCellValue(lastRow, lastCol - 2, "Totals:");
                mExcelView.setCellValue(lastRow, lastCol - 1, tmpNights);
                mExcelView.setCellValue(lastRow, lastCol, tmpAdults);
                mExcelView.setCellValue(lastRow, lastCol + 1, tmpChildren);
                // lastRow equals mRow after the loop, so this increment moves the cursor past the
                // totals row.
                mRow++;
            }
        }

        /// <summary>
        /// Maps a rate ID to its name by scanning the cached RateNames list. It returns
        /// "Unspecified" for IDs of zero or below and for IDs not found; for duplicate IDs the
        /// first match wins.
        /// </summary>
        private string getRateName(int pRateNameID)
        {
            if (pRateNameID <= 0) return "Unspecified";

            foreach (SdhRateNameModel myRateName in RateNames)
                if (myRateName.RateNameID == pRateNameID)
                    return myRateName.Name;
            return "Unspecified";
        }

        /// <summary>
        /// Writes one bold header row at mRow and sets each column's width, font size, alignment
        /// and number format. Its column order must match the order getReservations writes data in:
        /// optional Folio and Product, fixed guest and stay columns through Visits, optional
        /// reservation columns, then optional per-contact columns. It leaves mRow on the row below
        /// and mCol at 1.
        /// </summary>
        private void printHouseListHeader(ArrivalDepartStruct pArrivalDepartStruct)
        {
            mExcelView.setRowFontBold(mRow);
            // The header row is registered as a column header row with the sheet, as well as
            // bolded.
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Folio and Product are optional, so the fixed columns after them start at column 1, 2
            // or 3.
            if (pArrivalDepartStruct.Folio)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "0"); //Format as int
                mExcelView.setCellValue(mRow, mCol++, "Folio");
            }

            if (pArrivalDepartStruct.RoomName)
            {
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Product");
            }

            // Description, Guest, Mobile, Home Phone and Car Reg1 are always present and match the
            // description column plus the four per-contact columns that getReservations writes.
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@"); //Format as text
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@"); //Format as text
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol); //Format as text
            mExcelView.setCellValue(mRow, mCol++, "Mobile");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol); //Format as text
            mExcelView.setCellValue(mRow, mCol++, "Home Phone");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@"); //Format as text
            mExcelView.setCellValue(mRow, mCol++, "Car Reg1. No.");

            // The three date columns get a day/month/year format, while getReservations writes
            // them as already formatted strings.
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Created Date");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            // Nights, Adults and Children are right-aligned integer columns; the totals are later
            // written into these same three columns.
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0"); //Format as int
            mExcelView.setCellValue(mRow, mCol++, "Nights");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0"); //Format as int
            mExcelView.setCellValue(mRow, mCol++, "Adults");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0"); //Format as int
            mExcelView.setCellValue(mRow, mCol++, "Children");

            // Reason and Visits are always present, so the optional columns begin after Visits.
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol); //Format as text
            mExcelView.setCellValue(mRow, mCol++, "Reason");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormatText(mCol); //Format as text
            mExcelView.setCellValue(mRow, mCol++, "Visits");

            if (pArrivalDepartStruct.Eta)
            {
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "ETA");
            }

            if (pArrivalDepartStruct.Etd)
            {
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "ETD");
            }

            if (pArrivalDepartStruct.RateSelect)
            {
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Rate");
            }

            // Both accommodation columns and both balance columns use the sheet's currency format.
            if (pArrivalDepartStruct.AccomVal)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Accom Value");
            }

            if (pArrivalDepartStruct.TotalAccomVal)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Total Accom");
            }

            if (pArrivalDepartStruct.BookedBy)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
            }

            if (pArrivalDepartStruct.PayResp)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Pay Responsibility");
            }

            if (pArrivalDepartStruct.GroupName)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Group Name");
            }

            // The four reservation text headers take their captions from the active venue's
            // settings, not from fixed strings.
            if (pArrivalDepartStruct.ResText1)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, ActiveVenue.ReservationText1);
            }

            if (pArrivalDepartStruct.ResText2)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, ActiveVenue.ReservationText2);
            }

            if (pArrivalDepartStruct.ResText3)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, ActiveVenue.ReservationText3);
            }

            if (pArrivalDepartStruct.ResText4)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, ActiveVenue.ReservationText4);
            }

            if (pArrivalDepartStruct.TelExtension)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Tel. Ext.");
            }

            if (pArrivalDepartStruct.RespEmployee)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Resp. Employee");
            }

            if (pArrivalDepartStruct.Status)
            {
                mExcelView.setColWidth(mCol, 11);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Status");
            }

            if (pArrivalDepartStruct.Remarks)
            {
                // Remarks is the widest column, and the header row is set to wrap text when it is
                // shown.
                mExcelView.setColWidth(mCol, 70);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Remarks");
                mExcelView.setRowWrapText(mRow);
            }

            if (pArrivalDepartStruct.GuestBalance)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Guest Balance");
            }

            if (pArrivalDepartStruct.CompanyBalance)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Comp. Balance");
            }

            // The columns from here on are filled per contact in getReservations, so they must
            // stay last and in this order.
            if (pArrivalDepartStruct.ContactText1)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, ActiveVenue.ContactText1);
            }

            if (pArrivalDepartStruct.ContactText2)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, ActiveVenue.ContactText2);
            }

            if (pArrivalDepartStruct.CarRegNo2)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Car Reg2. No.");
            }

            if (pArrivalDepartStruct.Nationality)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@"); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
            }

            if (pArrivalDepartStruct.Email)
            {
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Email");
            }

            if (pArrivalDepartStruct.Id)
            {
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "ID Number");
            }

            if (pArrivalDepartStruct.Passport)
            {
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Passport");
            }

            if (pArrivalDepartStruct.ResidentialAdd)
            {
                mExcelView.setColWidth(mCol, 50);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol); //Format as text
                mExcelView.setCellValue(mRow, mCol++, "Residential Address");
            }

            // The cursor ends on the first data row with mCol at 1, which is where getReservations
            // starts writing.
            mRow++;
            mCol = 1;
        }

        #region public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            decimal amount = 0;
            string queryStr = getAccomAmountSumSQLStr(pStartDate, pEndDate, pWhereStr, pEffectiveDate);
            List<DBParam> myDBParamList = new List<DBParam>();
            DBParam myDBParam = new DBParam();
            myDBParam.Name = "@StartDate";
            myDBParam.DBType = DbType.DateTime;
            myDBParam.Value = pStartDate.Date;
            myDBParamList.Add(myDBParam);

            myDBParam = new DBParam();
            myDBParam.Name = "@EndDate";
            myDBParam.DBType = DbType.DateTime;
            myDBParam.Value = pEndDate.Date;
            myDBParamList.Add(myDBParam);

            // SUM with no GROUP BY returns one row, so the loop normally adds a single value to
            // the starting 0.
            DataTable dt = HelperClass.GetDataSetTable((await HelperClass.GetDataSet2(queryStr, myDBParamList)));
            foreach (DataRow myRow in dt.Rows)
            {
                amount += SQLObjectGetDecimal(myRow[0]);
            }
            return amount;
        }
        #endregion

        #region public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            //    Description:    Builds the query that sums the accommodation value between @StartDate and @EndDate
            //    Parameters:
            //                    pWhereStr       = additional conditions appended to the query

            string queryStr;
            // The effective-date window is appended after pWhereStr and is inclusive at both ends,
            // so a transaction dated on the start or end day is counted.
            string discString = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

            // Joining on TransferedFrom_ReservationID means a transaction is attributed to the
            // reservation it was transferred from. The caller's ReservationID and ProductID
            // conditions in pWhereStr narrow the result further.
            queryStr = "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) " +
                       "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
                       " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID " +
                       "WHERE SdlProductTypes.ProductTypeType <> " + 1 +
                       " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 " +
                       "AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + ActiveVenue.VenueID +
                       " AND SdReservations.ReservationStatusID <> " + 5 + " " +
                       pWhereStr + discString;

            return queryStr;
        }
        #endregion
    }
}
