using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

//using WinSysLog;



using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using TCPClient;
using Ionic.Zip;
using PrintingService;
//using Engine;
using System.Web;
using Infrastructure.Common.Enums;
using System.Net.NetworkInformation;
//using DatabaseHandlers.Enums;
//using Transitions;
//using DatabaseHandlers.Dtos;

namespace BelraBex
{
    /// <summary>
    /// EfrisESDInterface provides wrapper functions that can be called by the
    /// point of sales application to communicate with the EFRIS ESD (Electronic Invoicing 
    /// Management System) and ESD (Electronic Signing Device)
    /// </summary>
    public partial class EfrisESDInterface
    {
        /// <summary>
        /// This enumeration contains the definitions of the supported connection types
        /// </summary>
        public enum ConnectionType { Serial, Network }; // Wrapper connection type enum

        /// <summary>
        /// This enumeration contains the enumerations supported by the ESD Server interface
        /// </summary>
        enum InterfaceCode
        {
            GetServerTime,
            ClientInitialize,
            LogIn,
            GetKeyAndSignature,
            ForgetPassword,
            InvoiceReceipt,
            QueryInvoiceReceipt,
            InvoiceDetails,
            BillingUpload,
            CreditApplication,
            CreditNoteAppList,
            CreditNoteAppDetail,
            CreditNoteAppIssueApproval,
            CreditNoteAppCancel,
            SysDictUpdate,
            ZreportUpload,
            InvReconciliation,
            QueryCreditNoteAppDetail,
            QueryTaxInfoByTIN,
            VoidCreditNoteApp,
            AcqExchangeRate,
            QueryCancelCreditNote,
            QueryCommodityCat,
            QueryCommodityCatPag,
            QueryExciseDuty,
            GetAllExchangeRates,
            GoodsEnquiry,
            QueryStockQtyByGoodsID,
            BatchInvUpload,
            GoodsUpload,
            GoodsStockMaintain,
            UplExcLog,
            TCSUpgrSysFileDownl,
            QueryComCatMainBy,
            GetTCSLatestVer,
            CertificatePubKeyUpload,
            CheckTypeOfTaxpayer,
            GetAllBranches,
            GoodsStockTransfer,
            GoodsInqByCode
        };

        /// <summary>
        /// Payment mode codes
        /// </summary>
        enum PaymentMode
        {
            Credit = 101,
            Cash = 102,
            Cheque = 103,
            DemandDraft = 104,
            MobileMoney = 105,
            VisaMaster = 106,
            EFT = 107,
            POS = 108,
            RTGS = 109,
            SwiftTransfer = 110
        };

        #region EFII constant definitions

        /* Transaction type cosntants */
        enum TransactionType { Normal, CreditNote, DebitNote };

        /* sale type constant */
        enum SaleType { Cash, Credit };

        /* Alphabet */
        enum Alphabet
        {
            A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z
            
        };

        public enum BuyerType { B2B, B2C, B2Foreigner }
        #endregion

        #region Variable declarations
        /* The tax struct type is used for temporarily storing taxation values
         * before they can be packaged into the tax details tag array. */
        struct TaxStruct
        {
            public decimal TaxAmount;
            public decimal GrossAmount;
            public double Rate;
            public string Code;
        };

        #endregion
    }
}
