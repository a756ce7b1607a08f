/*
 * Builds a spreadsheet report of functions arriving within a date range, optionally limited to one
 * coordinator, and can add status-5 reservations fetched by a separate query. The public method
 * stores its arguments in fields, creates the sheet, awaits Func to fill it and then converts the
 * sheet into a ReportModel. Func writes a bold header row, gathers one or two data tables and
 * writes one sheet row for each data row with a positive reservation id. It reads the columns by
 * position and looks up contact, account, coordinator, status and charges for each row. mRow is
 * the shared cursor for the next sheet row, so it must be reset to 1 before Func runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;

namespace TorteBex.Conference
{
  /// <summary>
  /// Holds per-run state in fields, so one instance should not run two reports at once.
  /// </summary>
  public class FunctionsByCoordinator
  {
    private ClosedXML mExcelView;
    /// <summary>
    /// One-based index of the next sheet row to write; Func advances it after the header and after
    /// each written data row.
    /// </summary>
    private int mRow;
    private DateTime mStartDate;
    private DateTime mEndDate;
    private int mEmployee;
    private bool mInclOutOfService;
    /// <summary>
    /// Sets every field before awaiting Func, because Func reads them instead of taking parameters.
    /// </summary>
    public async Task<ReportModel> FunctionsByCoordinatorReport(DateTime pStartDate, DateTime pEndDate, bool pInclOutOfService, int pEmployee)
    {
      mInclOutOfService = pInclOutOfService;
      mEmployee = pEmployee;
      mStartDate = pStartDate;
      // Moves the end to the last second of the end day, so a midnight pEndDate becomes 23:59:59
      // that same day.
      mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
      List<string> description = new List<string>();
      string header = "Functions by Co-Ordinator";
      description.Add("A list of functions generated for a user defined period by Co-Ordinator.");
      mExcelView = new ClosedXML("Functions by Co-Ordinator");
      mRow = 1;
      await Func();
      return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
    }


    private async Task Func()
    {
      decimal totAmount = 0;
      string strWhere;
      decimal rate = 0;
      string contact = "";
      string account = "";
      int confID = -1;

      // Sets widths and alignments by column number; these must match the column numbers used for
      // the header and data cells below.
      mExcelView.setColWidth(1, 15);
      mExcelView.setColWidth(2, 10);
      mExcelView.setColWidth(3, 15);
      mExcelView.setColWidth(4, 15);
      mExcelView.setColWidth(5, 10);
      mExcelView.setColWidth(6, 20);
      mExcelView.setColWidth(7, 20);
      mExcelView.setColWidth(8, 20);
      mExcelView.setColWidth(9, 20);
      mExcelView.setColWidth(10, 20);
      mExcelView.setColWidth(11, 30);
      mExcelView.setColWidth(12, 30);
      mExcelView.setColWidth(13, 20);
      mExcelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
      mExcelView.setColAlignment(2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
      mExcelView.setColAlignment(5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
      mExcelView.setColAlignment(10, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
      mExcelView.setColAlignment(13, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
      // Registers row 1 as the column-header range and bolds it before the captions are written.
      mExcelView.addRowToColumnHeadersRange(mRow);
      mExcelView.setRowFontBold(mRow);
      mExcelView.setColFormat(1, "dd/MM/yyyy");
      mExcelView.setCellValue(mRow, 1, "Function Date");
      mExcelView.setCellValue(mRow, 2, "Ref no.");
      mExcelView.setCellValue(mRow, 3, "Function Name");
      mExcelView.setCellValue(mRow, 4, "Function Type");
      mExcelView.setCellValue(mRow, 5, "Pax");
      mExcelView.setCellValue(mRow, 6, "Booked By Contact");
      mExcelView.setCellValue(mRow, 7, "Booked By Company");
      mExcelView.setCellValue(mRow, 8, "Co-Ordinator");
      mExcelView.setCellValue(mRow, 9, "Status");
      mExcelView.setCellValue(mRow, 10, "Value");
      mExcelView.setCellValue(mRow, 11, "Remarks");
      mExcelView.setCellValue(mRow, 12, "Venues");
      mExcelView.setColFormat(12, "@");
      mRow++;

      // This filter text is passed to the stored procedure as the @WhereStr value and leaves out
      // inactive rows and rows with status 5.
      strWhere = " AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID <> " + 5.ToString();

      // A negative mEmployee means all coordinators; the filter is appended only when the id
      // appears in the cached user list.
      if (mEmployee >= 0)
      {
        foreach (SdlUserModel X in BelraBex.GarletorCache.Users)
        {
          if (X.UserID == mEmployee)
          {
            strWhere = strWhere + "AND Responsible_UserID=" + X.UserID.ToString();
            break;
          }
        }
      }



      // Both bounds are sent as .Date, so the 23:59:59 end time is cut back to midnight of the end
      // day.
      List<DBParam> parms = new List<DBParam>
              {
                  new DBParam { Name = "@DateArrivalStart", DBType=DbType.DateTime, Value = mStartDate.Date },
                  new DBParam { Name = "@DateArrivalEnd", DBType=DbType.DateTime, Value = mEndDate.Date },
                  new DBParam { Name = "@WhereStr", DBType=DbType.String, Value = strWhere },
              };
      List<DataTable> dtList = new List<DataTable>();
      DataTable dtable;
      // The same parms list, including this flag, is also passed with the inline query below.
      parms.Add(new DBParam { Name = "@IsCancelled", DBType = DbType.Boolean, Value = true });
      var ds = await HelperClass.GetDataSetStoredProcedure2("CMSReports", parms);
      dtable = HelperClass.GetDataSetTable(ds);
      dtList.Add(dtable);

      if (mInclOutOfService)
      {

        // strWhere is reused to hold a full SELECT whose column order must match the positional
        // reads below: D[0] arrival, D[1] id, D[2] adults, D[3] contact, D[4] account, D[5]
        // responsible user, D[6] status, D[8] group name, D[9] type, D[10] remarks, D[11] venue
        // name.
        strWhere = 
         "SELECT R.DateArrival,R.Conf_ReservationID,R.Adults,R.ContactID,R.Other_AccountID,R.Responsible_UserID,R.ReservationStatusID,R.CancelReason,R.GroupName,(SELECT Name FROM GarletorConferenceTypes WITH (NOLOCK) WHERE GarletorConferenceTypes.ConferenceTypeID = R.ConferenceTypeID),R.Remarks,(SELECT prod.Name FROM GarletorProducts AS prod WITH (NOLOCK) WHERE prod.ProductID IN (SELECT p.ProductID FROM SdReservations AS p WITH (NOLOCK) WHERE p.IsConference =  " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND p.IsConfRoom =  " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND p.Conf_ReservationID = R.ReservationID)),R.CancelDate " +
         "FROM SdReservations R WITH (NOLOCK) " +
         "WHERE R.ReservationStatusID =" + 5.ToString() + " AND R.IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND R.DateArrival >= @DateArrivalStart AND R.DateArrival <= @DateArrivalEnd";
        DataTable tblCancel = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strWhere, parms));

        // A null result adds nothing, so the report then holds only the stored-procedure rows.
        if (tblCancel != null)
        {
          dtList.Add(tblCancel);
        }
      }

      // The loop reads both tables by position, so the stored procedure must return columns in the
      // same order as the inline query.
      foreach (var tbl in dtList)
      {
        foreach (DataRow D in tbl.Rows)
        {
          // Rows whose id is zero or less are skipped and do not use up a sheet row.
          confID = BelraBex.DBUtils.SQLObjectGetId(D[1]);
          if (confID > 0)
          {
            contact = await BelraBex.SdlContact.GetNameSurname(BelraBex.DBUtils.SQLObjectGetId(D[3]));
            account = await BelraBex.GarletorAccount.GetName(BelraBex.DBUtils.SQLObjectGetId(D[4]));

            mExcelView.setCellValue(mRow, 1, BelraBex.DBUtils.SQLObjectGetDateTime(D[0]).ToString());
            mExcelView.setCellValue(mRow, 2, confID);

            mExcelView.setCellValue(mRow, 3, BelraBex.DBUtils.SQLObjectGetString(D[5]) == null ? "Unknown" : BelraBex.DBUtils.SQLObjectGetString(D[8]));
            mExcelView.setCellValue(mRow, 4, BelraBex.DBUtils.SQLObjectGetString(D[5]) == null ? "Unspecified" : BelraBex.DBUtils.SQLObjectGetString(D[9]));

            // A missing adults value is shown as 0; any other value is written as a short integer.
            if (BelraBex.DBUtils.SQLObjectGetId(D[2]) == -1)
              mExcelView.setCellValue(mRow, 5, 0);
            else mExcelView.setCellValue(mRow, 5, Convert.ToInt16(D[2]));

            mExcelView.setCellValue(mRow, 6, (string.IsNullOrEmpty(contact) ? "Unknown" : contact));
            // An empty account name is shown as "<Guest>".
            mExcelView.setCellValue(mRow, 7, (string.IsNullOrEmpty(account) ? "<Guest>" : account));
            mExcelView.setCellValue(mRow, 8, BelraBex.DBUtils.SQLObjectGetId(D[5]) <= 0 ? "Unknown" : BelraBex.SdlUser.GetUserFirstLastName(BelraBex.DBUtils.SQLObjectGetId(D[5])));
            // The status description is looked up only for ids above -1; otherwise the cell is
            // left empty.
            mExcelView.setCellValue(mRow, 9, BelraBex.DBUtils.SQLObjectGetId(D[6]) > -1 ? BelraBex.SdlReservationStatus.GetReservationStatus(BelraBex.DBUtils.SQLObjectGetId(D[6])).Description : "");

            // Charges are worked out separately for each reservation and written as currency in
            // column 10.
            rate = await BelraBex.SdhReservation.CalcChargesOnConference(confID);
            totAmount = totAmount + rate;
            mExcelView.setCellValue(mRow, 10, rate);
            mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 11, BelraBex.DBUtils.SQLObjectGetString(D[10]));
            mExcelView.setRowWrapText(mRow);
            mExcelView.setColAlignment(10, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

            // A leading hyphen is removed and written back into the DataRow. The remaining "-" and
            // "/" then become " and ", so "-RoomA-RoomB" becomes "RoomA and RoomB".
            if (BelraBex.DBUtils.SQLObjectGetString(D[11]).StartsWith("-"))
            {
              D[11] = BelraBex.DBUtils.SQLObjectGetString(D[11]).Substring(1);
            }
            mExcelView.setCellValue(mRow, 12, BelraBex.DBUtils.SQLObjectGetString(D[11]).Replace("-", " and ").Replace("/", " and "));
            // Column 12 is set to text format so the joined venue names are not read as numbers or
            // dates.
            mExcelView.setCellFormatText(mRow, 12);
            mRow++;
          }
        }
      }
    }
  }
}
