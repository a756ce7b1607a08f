/*
 * Everything needed to build one printed docket or invoice. It holds the transactions, terminal,
 * table, room and user names, the open tab, delivery contact, QR code images, invoice-device
 * details, venue, payment types, taxes, levies, closing details, balances and foreign-currency
 * totals. PrintingModel passes lists of these in PrintingData and UpdateQueueModel.
 * CanSaveESDInvoicePDF is the only logic, a check on the device ID.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    public class DocketConstructionData
    {
        /// <summary>
        /// Gives nearly every property a non-null default. IDs are set to -1, strings to empty, and
        /// lists and models to fresh instances, so docket code can read most fields unguarded. The
        /// delivery contact's first name, last name and cell number, PosTrans, TranTotals and
        /// ReturnDetails are not assigned here.
        /// </summary>
        public DocketConstructionData()
        {
            InvoiceID = -1;
            TranDetail = false;
            ExcludeResSystem = false;
            SupervisorID = -1;
            ActiveUserID = -1;
            PrintToLocal = false;
            SlipQueueID = -1;
            Transactions = new List<SdhTransactionModel>();
            POSTerminal = new SdhTerminalModel();
            TableName = String.Empty;
            ShowDeleted = false;
            UserName = String.Empty;
            RoomName = String.Empty;
            ReservationID = -1;
            SiteID = -1;
            PosTab = new SdhPosTabModel();
            PosReturnDetails = 0;
            PosDelivery = new PosDeliveryModel();
            PosDeliveryContactID = -1;
            PosDeliveryContactAddress = String.Empty;
            // Both QR code arrays start as zero-length, not null, so a length check is enough to
            // tell whether a code is present.
            ZapperQRCode = new byte[] { };
            ESDQRCode = new byte[] { };
            ESDInvoiceNumber = string.Empty;
            ESDInvoiceCode = string.Empty;
            ESDInvoiceDate = string.Empty;
            ActiveVenue = new SdlVenueInfoModel();
            PaymentTypes = new List<SdlPaymentTypeModel>();
            Taxes = new List<TaxInfo>();
            Levies = new List<LevyInfo>();
            DefaultTaxName = String.Empty;
            Closed_UserName = String.Empty;
            // SqlDateTime.MinValue is the earliest date SQL Server's datetime type accepts. Using
            // it as the default keeps an unset closing date storable in such a column.
            Closed_Date = SqlDateTime.MinValue.Value;
            SupervisorName = String.Empty;
            OnlineOrderPaymentOption = OnlineOrderPaymentOption.Online;
            BalanceDue = 0;
            TotalPay = 0;
            FooterBalDue = 0;
            ForeignCurrenciesTotals = new List<string>();
            ForeignCurrencyExchangeTotal = String.Empty;
            ESDDeviceID = -1;
            ESDRegID = String.Empty;
            TaxName = String.Empty;
            InvoiceFooter = String.Empty;
            ForeignCurrency = new List<SdhCurrencyModel>();
        }
        public int SlipQueueID { get; set; }
        public List<SdhTransactionModel> Transactions { get; set; }
        public SdhTerminalModel POSTerminal { get; set; }
        public String TableName { get; set; }
        public Boolean ShowDeleted { get; set; }
        public String UserName { get; set; }
        public String RoomName { get; set; }
        public int ReservationID { get; set; }
        public long SiteID { get; set; }
        public int InvoiceID { get; set; }
        public bool TranDetail { get; set; }
        public bool ExcludeResSystem { get; set; }
        public int SupervisorID { get; set; }
        public int ActiveUserID { get; set; }
        public bool PrintToLocal { get; set; }
        public SdhPosTabModel PosTab { get; set; }
        public int PosReturnDetails { get; set; }
        public PosDeliveryModel PosDelivery { get; set; }
        public int PosDeliveryContactID { get; set; }
        public String PosDeliveryContactAddress { get; set; }
        public String PosDeliveryContactFirstname { get; set; }
        public String PosDeliveryContactTelNumberCell { get; set; }
        public String PosDeliveryContactLastname { get; set; }
        public byte[] ZapperQRCode { get; set; }
        public byte[] ESDQRCode { get; set; }
        public String ESDInvoiceNumber { get; set; }
        public String ESDInvoiceCode { get; set; }
        public String ESDInvoiceDate { get; set; }
        /// <summary>
        /// PosTrans is the one list the constructor leaves null.
        /// </summary>
        public List<PosTrans> PosTrans { get; set; }
        public TranTotals TranTotals { get; set; }
        public ReturnDetailsStruct ReturnDetails { get; set; }
        public SdlVenueInfoModel ActiveVenue { get; set; }
        public List<SdlPaymentTypeModel> PaymentTypes { get; set; }
        public List<TaxInfo> Taxes { get; set; }
        public List<LevyInfo> Levies { get; set; }
        public String DefaultTaxName { get; set; }
        public String Closed_UserName { get; set; }
        public DateTime Closed_Date { get; set; }
        public String SupervisorName { get; set; }
        public OnlineOrderPaymentOption OnlineOrderPaymentOption { get; set; }
        public decimal BalanceDue { get; set; }
        public decimal TotalPay { get; set; }
        public decimal FooterBalDue { get; set; }
        public List<String> ForeignCurrenciesTotals { get; set; }
        public String ForeignCurrencyExchangeTotal { get; set; }
        public int ESDDeviceID { get; set; }
        public String ESDRegID { get; set; }
        public String TaxName { get; set; }
        public string InvoiceFooter { get; set; }
        public List<SdhCurrencyModel> ForeignCurrency { get; set; }

        /// <summary>
        /// True only for a positive device ID that is neither 10 nor 11. The default -1 gives
        /// false, 5 gives true, and 10 gives false.
        /// </summary>
        public Boolean CanSaveESDInvoicePDF
        {
            get { return ESDDeviceID > 0 && ESDDeviceID != 10 && ESDDeviceID != 11; }
        }
    }
}
