using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using ClosedXML.Excel;

namespace TorteBex.POS_And_Stock
{
  /// <summary>
  ///   Produces reports displaying data for a user-defined time period regarding the various goods received
  ///   and the items they composed of made by one or all suppliers.
  /// </summary>
  public class GoodsReceivedPerSupplier
  {
    /// <summary>
    ///   Excel worksheet used for generating the report.
    /// </summary>
    private ClosedXML excelView;

    /// <summary>
    ///   Rows and columns used for Excel printing.
    /// </summary>
    private int row;

    private int col;

    #region Public Methods

    /// <summary>
    ///   Generates the Goods Received per supplier report.
    /// </summary>
    /// <param name="pStartDate">
    ///   Start Date <see cref="DateTime" />object that represents the begin of report DateTime range.
    /// </param>
    /// <param name="pEndDate">
    ///   End Date <see cref="DateTime" />object that represents the end of report DateTime range.
    /// </param>
    /// <param name="pInclLordaliaVariance">
    ///   Value indicating whether Lordalia Variance orders should be included in the report or excluded from it.
    /// </param>
    /// <param name="pSupplierID">
    ///   Id of the supplier from the database. If expected to receive data for all available suppliers - provide 0 or -1
    ///   for this parameter.
    /// </param>
    public async System.Threading.Tasks.Task<ReportModel> GoodsReceivedPerSupplierReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance,
      int pSupplierID, bool pFilterByDateCreated)
    {
      #region Headers

      List<string> description = new List<string>();
      string head = "Goods Received per Supplier";
      description.Add("This report displays a list of all stock received within the user specified time period.");
      description.Add("The report shows the stock received per supplier");

      //Excel view contents
      this.excelView = new ClosedXML("Goods Received per Supplier");
      this.row = 1;
      this.col = 1;

      #endregion Headers

      #region Query Construction

      string query;
      List<DBParam> dataParameters = new List<DBParam>();
      DBParam param;
      string accountsTable = GarletorCache.GetSharedTableName("SdAccounts");
      query = "SELECT GR.DateTimeReceived," +
              "GR.OrderNumber," +
              "GR.InvoiceNumber," +
              "GR.DiscountAmount," +
              "GR.DeliveryCost," +
              "AC.Name," +
              "GR.StorageAreaID," +
              "GR.ReceivingUserID," +
              "GR.InvoiceAmount," +
              "GR.DiscountIncTax," +
              "GR.DeliveryCostInclTax," +
              "GR.InvTaxTotal," +
              "GR.CurrencyNumber," +
              "GR.ForeignRate," +
              "GR.DateCreated" +
              " FROM GarletorGoodsReceivedHeader AS GR WITH (NOLOCK)" +
              " INNER JOIN " + accountsTable + " AS AC WITH (NOLOCK) ON GR.SupplierID=AC.AccountID";

      if (pFilterByDateCreated)
      {
        query += " WHERE GR.DateCreated>=@StartDate AND GR.DateCreated<=@EndDate";
      }
      else
      {
        query += " WHERE GR.DateTimeReceived>=@StartDate AND GR.DateTimeReceived<=@EndDate";
      }

      if (pSupplierID > 0)
      {
        query += " AND GR.SupplierID=@SupplierID";
        dataParameters.Add(new DBParam() {Name = "@SupplierID", DBType = DbType.Int32, Value = pSupplierID});
      }

      if (!pInclLordaliaVariance)
      {
        query += " AND GR.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
      }

      query +=
        " ORDER BY AC.Name, GR.DateTimeReceived";

      // Data parameters
      param = new DBParam() {Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date};
      dataParameters.Add(param);
      param = new DBParam() {Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1)};
      dataParameters.Add(param);

      #endregion Query Construction


      #region CSV And Excel Build

      // Get and iterate through the data
      DataTable GRVTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, dataParameters));

      // Keep update of current supplier
      // when current row refers to a new supplier - the old one must be printed
      // Print all rows that refer to a SAME supplier in the same section
      string currentSupplier = "";

      List<SdhCurrencyModel> currencies = null;
      string currSymbol = GarletorCache.ActiveVenue.CurrencySymbol;
      List<CurrencyCodes.CurrencyCode> codes = null;

      GRVSupplier supplier = new GRVSupplier() {Rows = new List<GRVSupplierRow>()};

      foreach (DataRow row in GRVTable.Rows)
      {
        decimal invAmount = DBUtils.SQLObjectGetDecimal(row[8]);
        decimal taxTotal = DBUtils.SQLObjectGetDecimal(row[11]);
        string SupplierName = DBUtils.SQLObjectGetString(row[5]);

        // If a new supplier section has come (start of a supplier block)
        // print the old one
        if (!string.IsNullOrEmpty(currentSupplier) && currentSupplier != SupplierName)
        {
          printSupplier(ref this.excelView, ref this.row, supplier, currentSupplier, false);
          supplier = new GRVSupplier();
          supplier.Rows = new List<GRVSupplierRow>();
          supplier.Headers = new List<GRVSupplierHeader>();
        }

        GRVSupplierRow supplierRow = new GRVSupplierRow()
        {
          DateReceived = DBUtils.SQLObjectGetDateTime(row[0]),
          DateCreated = DBUtils.SQLObjectGetDateTime(row[14]),
          OrderNumber = DBUtils.SQLObjectGetString(row[1]),
          InvoiceNumber = DBUtils.SQLObjectGetString(row[2]) == "?" ? "" : DBUtils.SQLObjectGetString(row[2]),
          DiscountAmount = DBUtils.SQLObjectGetDecimal(row[3]),
          DeliveryCharges = DBUtils.SQLObjectGetDecimal(row[4]),
          DiscountTaxIncl = DBUtils.SQLGetObjectBoolean(row[9]),
          DeliveryTaxIncl = DBUtils.SQLGetObjectBoolean(row[10]),
          SupplierName = SupplierName,
          StorageArea = StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(row[6])),
          ReceivingUser = SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(row[7])),
          TotalIncl = invAmount,
          Tax = taxTotal,
          ForeignRate = DBUtils.SQLObjectGetDecimal(row[13]),
          CurrencyNumber = row[12] == DBNull.Value ? -1 : Convert.ToInt32(row[12])
        };
        supplier.Rows.Add(supplierRow);

        if (supplierRow.CurrencyNumber > 0)
        {
          currSymbol = getCurrencySymbol(ref currencies, ref codes, supplierRow.CurrencyNumber);
          if (GarletorCache.ListIsNullOrEmpty(supplier.Headers))
            supplier.Headers = new List<GRVSupplierHeader>();
          bool exists = false;
          for (int i = 0; i < supplier.Headers.Count; i++)
          {
            if (supplier.Headers[i].CurrencyNumber == supplierRow.CurrencyNumber)
            {
              exists = true;
              GRVSupplierHeader updatedHeader = supplier.Headers[i];
              updatedHeader.Total += invAmount * supplierRow.ForeignRate;
              supplier.Headers[i] = updatedHeader;
              break;
            }
          }

          if (!exists)
          {
            supplier.Headers.Add(new GRVSupplierHeader()
            {
              CurrencyNumber = supplierRow.CurrencyNumber,
              Symbol = currSymbol,
              Total = invAmount * supplierRow.ForeignRate
            });
          }
        }

        supplier.TotalIncl += invAmount;
        supplier.TotalTax += taxTotal;
        currentSupplier = SupplierName;
      }

      if (!string.IsNullOrEmpty(currentSupplier) && !GarletorCache.ListIsNullOrEmpty(supplier.Rows))
      {
        printSupplier(ref this.excelView, ref this.row, supplier, currentSupplier, true);
      }


      #endregion CSV And Excel Build

      #region PDF and Excel Convert

      // Time to convert the CSV or the Excel report into a PDF and an Excel output files
      return Converter.ConvertFromExcel(this.excelView, head, description, pStartDate, pEndDate);

      #endregion PDF and Excel Convert
    }

    #region Local Structs

    private struct GRVSupplier
    {
      public List<GRVSupplierRow> Rows;
      public List<GRVSupplierHeader> Headers;
      public decimal TotalIncl;
      public decimal TotalTax;
    }

    private struct GRVSupplierHeader
    {
      public string Symbol;
      public int CurrencyNumber;
      public decimal Total;
    }

    /// <summary>
    ///   Contains all parameters of the report line.
    /// </summary>
    private struct GRVSupplierRow
    {
      public int CurrencyNumber;
      /// <summary>
      ///   Time and date of goods received.
      /// </summary>
      public DateTime DateReceived;

      /// <summary>
      /// Date created in Lordalia.
      /// </summary>
      public DateTime DateCreated;

      /// <summary>
      ///   Order number.
      /// </summary>
      public string OrderNumber;

      /// <summary>
      ///   Invoice number.
      /// </summary>
      public string InvoiceNumber;

      /// <summary>
      ///   Supplier name
      /// </summary>
      public string Supplier;

      /// <summary>
      ///   Storage area where goods are stored.
      /// </summary>
      public string StorageArea;

      /// <summary>
      ///   Name of the user.
      /// </summary>
      public string UserName;

      /// <summary>
      ///   Total cost excluded tax.
      /// </summary>
      public decimal TotalExcl;

      /// <summary>
      ///   Tax amount.
      /// </summary>
      public decimal Tax;

      /// <summary>
      ///   Total cost with tax.
      /// </summary>
      public decimal TotalIncl;

      public decimal ForeignRate;

      /// <summary>
      ///   Discount Amount (if there is a discount).
      /// </summary>
      public decimal DiscountAmount;

      /// <summary>
      ///   Delivery Charges (if there are any).
      /// </summary>
      public decimal DeliveryCharges;

      /// <summary>
      ///   Indicates whether the Discount Amount is tax-inclusive
      /// </summary>
      public bool DiscountTaxIncl;

      /// <summary>
      ///   Indicates whether the Delivery Charges are tax-inclusive
      /// </summary>
      public bool DeliveryTaxIncl;

      public string SupplierName;
      public string ReceivingUser;
    }
    #endregion

    #endregion Public Methods

    #region Private Methods

    private string getCurrencySymbol(ref List<SdhCurrencyModel> pCurrencies, ref List<CurrencyCodes.CurrencyCode> pCodes, int pCurrencyNumber)
    {
      if (pCurrencies == null)
      {
        pCurrencies = GarletorCache.Currencies;
      }
      if (!GarletorCache.ListIsNullOrEmpty(pCurrencies))
      {
        for (int i = 0; i < pCurrencies.Count; i++)
        {
          if (pCurrencies[i].CurrencyNumber == pCurrencyNumber)
          {
            return pCurrencies[i].Symbol;
          }
        }
      }

      pCodes = GarletorCache.CurrencyCodes.CurrCodes;
      for (int i = 0; i < pCodes.Count; i++)
      {
        if (pCodes[i].Number == pCurrencyNumber)
        {
          return pCodes[i].Symbol;
        }
      }
      return string.Empty;
    }

    /// <summary>
    ///   Prints supplier data.
    /// </summary>
    /// <param name="excelView">Excel view to update.</param>
    /// <param name="row">Row position.</param>
    /// <param name="supplier">
    ///   Structure containing the total and rows of the supplier in question. Data is updated after this
    ///   method is completed.
    /// </param>
    /// <param name="supplierName">Supplier name.</param>
    private void printSupplier(
      ref ClosedXML excelView,
      ref int row,
      GRVSupplier supplier,
      string supplierName,
      bool pIsLastGroup)
    {
      row++;

      //Temporary column storage
      int col = 1;

      const string dateFormatPattern = "dd/MM/yyyy HH:mm:ss";

      //Print supplier name
      row++;
      row++;
      excelView.setRowFontBold(row);
      excelView.setCellValue(row, 1, supplierName);
      row++;
      //Print column names
      row++;
      excelView.setRowFontBold(row);
      excelView.addRowToColumnHeadersRange(row);



      setHeaderCell(excelView, pIsLastGroup, row, col++, "Delivery", 30, XLDrawingHorizontalAlignment.Left,
        dateFormatPattern);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Date Created", 30, XLDrawingHorizontalAlignment.Left,
        dateFormatPattern);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Order Number", 18, XLDrawingHorizontalAlignment.Left);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Invoice Number", 14, XLDrawingHorizontalAlignment.Left);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Discount Amount", 16, XLDrawingHorizontalAlignment.Right);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Discount Tax", 16, XLDrawingHorizontalAlignment.Left);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Delivery Charges", 16, XLDrawingHorizontalAlignment.Right);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Delivery Tax", 16, XLDrawingHorizontalAlignment.Left);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Supplier", 15, XLDrawingHorizontalAlignment.Left);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Storage Area", 12, XLDrawingHorizontalAlignment.Left);

      if (pIsLastGroup)
      {
        excelView.setColWidth(col, 15);
        excelView.setColFontSize(col, 8);
      }
      excelView.setCellColor(row, col, Color.LightGray);
      excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
      excelView.setCellValue(row, col, "Receiving User");
      col++;

      string totalFormatPattern = excelView.getCurrencyFormat();
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Invoice Total (Excl.)", 16, XLDrawingHorizontalAlignment.Right, totalFormatPattern);
      setHeaderCell(excelView, pIsLastGroup, row, col++, "Tax Amount", 16, XLDrawingHorizontalAlignment.Right, totalFormatPattern);

      setHeaderCell(excelView, pIsLastGroup, row, col++, "Invoice Total (Incl.)", 16, XLDrawingHorizontalAlignment.Right, totalFormatPattern);
      if (!GarletorCache.ListIsNullOrEmpty(supplier.Headers))
      {
        for (int i = 0; i < supplier.Headers.Count; i++)
        {
          excelView.setColWidth(col, 16);
          excelView.setColFontSize(col, 8);
          excelView.setCellColor(row, col, Color.LightGray);
          excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
          excelView.setCellValue(row, col, "Invoice Total (Incl.)(" + supplier.Headers[i].Symbol + ")");
          col++;
        }
      }

      SqlDateTime sqlMinDate = SqlDateTime.MinValue;
      DateTime minDate = sqlMinDate.Value;
      //Print all data
      for (int i = 0; i < supplier.Rows.Count; i++)
      {
        DateTime dtCreated = supplier.Rows[i].DateCreated;
        string dateCreatedPrint = DateTime.Compare(dtCreated, minDate) > 0 ? dtCreated.ToString() : "";
        row++;
        excelView.setCellValue(row, 1, supplier.Rows[i].DateReceived.ToString());
        excelView.setCellValue(row, 2, dateCreatedPrint);
        excelView.setCellValue(row, 3, supplier.Rows[i].OrderNumber);
        excelView.setCellValue(row, 4, supplier.Rows[i].InvoiceNumber);
        excelView.setCellValue(row, 5, -Math.Abs(supplier.Rows[i].DiscountAmount));
        excelView.setCellValue(row, 6, supplier.Rows[i].DiscountTaxIncl ? "Inclusive" : "Exclusive");
        excelView.setCellValue(row, 7, supplier.Rows[i].DeliveryCharges);
        excelView.setCellValue(row, 8, supplier.Rows[i].DeliveryTaxIncl ? "Inclusive" : "Exclusive");
        excelView.setCellValue(row, 9, supplier.Rows[i].SupplierName);
        excelView.setCellValue(row, 10, supplier.Rows[i].StorageArea);
        excelView.setCellAlignment(row, 11, XLDrawingHorizontalAlignment.Left);
        excelView.setCellValue(row, 11, supplier.Rows[i].ReceivingUser);
        excelView.setCellValue(row, 12, supplier.Rows[i].TotalIncl - supplier.Rows[i].Tax);
        excelView.setCellValue(row, 13, supplier.Rows[i].Tax);
        excelView.setCellValue(row, 14, supplier.Rows[i].TotalIncl);

        if (supplier.Rows[i].CurrencyNumber > 0)
        {
          col = 15;
          for (int j = 0; j < supplier.Headers.Count; j++)
          {
            if (supplier.Headers[j].CurrencyNumber != supplier.Rows[i].CurrencyNumber)
            {
              col++;
            }
            else
            {
              excelView.setColFormat(col, excelView.getCurrencyFormat(supplier.Headers[j].Symbol));
              excelView.setCellValue(row, col, supplier.Rows[i].TotalIncl * supplier.Rows[i].ForeignRate);
            }
          }
        }
      }

      //Add total
      if (pIsLastGroup)
      {
        excelView.setColFormat(5, totalFormatPattern);
        excelView.setColFormat(7, totalFormatPattern);
      }
        

      row++;
      excelView.setRowFontBold(row);
      excelView.setCellAlignment(row, 11, XLDrawingHorizontalAlignment.Right);
      excelView.setCellValue(row, 11, "Totals :");

      if (pIsLastGroup)
      {
        excelView.setColFormat(12, totalFormatPattern);
      }
      excelView.setCellValue(row, 12, supplier.TotalIncl - supplier.TotalTax);

      if (pIsLastGroup)
      {
        excelView.setColFormat(13, totalFormatPattern);
      }
      excelView.setCellValue(row, 13, supplier.TotalTax);

      if (pIsLastGroup)
      {
        excelView.setColFormat(14, totalFormatPattern);
        excelView.setColAlignment(14, XLDrawingHorizontalAlignment.Right);
      }
      excelView.setCellValue(row, 14, supplier.TotalIncl);

      if (!GarletorCache.ListIsNullOrEmpty(supplier.Headers))
      {
        col = 15;
        for (int i = 0; i < supplier.Headers.Count; i++)
        {
          excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
          excelView.setCellValue(row, col, supplier.Headers[i].Total);
          col++;
        }
      }
    }

    #region Supporting Methods

    private void setHeaderCell(ClosedXML pExcelView, bool pApplyColumnStyles, int pRow, int pCol, string pText,
      int pWidth, XLDrawingHorizontalAlignment pAlignment, string pColFormat = null)
    {
      if (pApplyColumnStyles)
      {
        pExcelView.setColWidth(pCol, pWidth);
        pExcelView.setColFontSize(pCol, 8);

        if (!string.IsNullOrEmpty(pColFormat))
        {
          pExcelView.setColFormat(pCol, pColFormat);
        }
      }
      pExcelView.setCellColor(pRow, pCol, Color.LightGray);
      if (pApplyColumnStyles)
      {
        pExcelView.setColAlignment(pCol, pAlignment);
      }
      pExcelView.setCellValue(pRow, pCol, pText);
    }

    #endregion Supporting Methods

    #endregion Private Methods
  }
}
