/*
 * Declares the nested types that TimsESDInterface exchanges with the ESD service. These are the
 * reply shapes Json.NET fills for the code, import item and purchase searches, two item list
 * classes referenced when building OSCU bodies, and the private TransactionType enum the signing
 * methods use to choose which transactions become lines.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BelraBex
{
    public partial class TimsESDInterface
    {
        #region V1
        /// <summary>
        /// Holds the fields of one purchase item line, with amounts and quantities typed as int.
        /// Every member is a private auto-property and the class declares nothing else, so no code
        /// outside it can read or set these values.
        /// </summary>
        public class ItemList
        {
            #region members
            private int itemSeq { get; set; }
            private string itemCd { get; set; }
            private string itemClsCd { get; set; }
            private string itemNm { get; set; }
            private string bcd { get; set; }
            private string spplrItemClsCd { get; set; }
            private string spplrItemCd { get; set; }
            private string spplrItemNm { get; set; }
            private string pkgUnitCd { get; set; }
            private string pkg { get; set; }
            private string qtyUnitCd { get; set; }
            private int qty { get; set; }
            private int prc { get; set; }
            private int splyAmt { get; set; }
            private int dcRt { get; set; }
            private int dcAmt { get; set; }
            private int taxblAmt { get; set; }
            private int taxTyCD { get; set; }
            private int taxAmt { get; set; }
            private int totAmt { get; set; }
            private string itemExprDt { get; set; }

            #endregion members
        }

        /// <summary>
        /// Holds the fields of one stock item line, again as private auto-properties only. Here
        /// taxTyCD is a string, whereas ItemList declares it as an int.
        /// </summary>
        public class StockItemList
        {
            #region members
            private int itemSeq { get; set; }
            private string itemCd { get; set; }
            private string itemClsCd { get; set; }
            private string itemNm { get; set; }
            private string bcd { get; set; }
            private string pkgUnitCd { get; set; }
            private string pkg { get; set; }
            private string qtyUnitCd { get; set; }
            private int qty { get; set; }
            private string itemExprDt { get; set; }
            private int prc { get; set; }
            private int splyAmt { get; set; }
            private int totDcAmt { get; set; }
            private int taxblAmt { get; set; }
            private string taxTyCD { get; set; }
            private int taxAmt { get; set; }
            private int totAmt { get; set; }

            #endregion members
        }
        #endregion V1

        #region V2
        /// <summary>
        /// The three common reply fields, all kept as strings, so resultCd has to be parsed before
        /// it can be compared with an EsdResultCode value.
        /// </summary>
        public class Result
        {
            public string resultCd { get; set; }
            public string resultMsg { get; set; }
            public string resultDt { get; set; }
        }

        /// <summary>
        /// One entry inside a code class. The code search uses cd as the tax category or country
        /// code, cdNm as the name, cdDesc as the tax description, and parses userDfnCd1 as the tax
        /// percentage.
        /// </summary>
        public class Detail
        {
            public string cd { get; set; }
            public string cdNm { get; set; }
            public string cdDesc { get; set; }
            public string useYn { get; set; }
            public int srtOrd { get; set; }
            public string userDfnCd1 { get; set; }
            public string userDfnCd2 { get; set; }
            public string userDfnCd3 { get; set; }
        }

        /// <summary>
        /// cdClsNm decides how the entries in dtlList are handled; Taxation Type and Country are
        /// the only names the code search acts on.
        /// </summary>
        public class ClassificationList
        {
            public string cdCls { get; set; }
            public string cdClsNm { get; set; }
            public string cdClsDesc { get; set; }
            public string useYn { get; set; }
            public string userDfnNm1 { get; set; }
            public string userDfnNm2 { get; set; }
            public string userDfnNm3 { get; set; }
            public List<Detail> dtlList { get; set; }
        }

        /// <summary>
        /// Json.NET matches property names without regard to case by default, so clsList binds
        /// whether the reply uses that exact spelling or another casing.
        /// </summary>
        public class Data
        {
            public List<ClassificationList> clsList { get; set; }
        }

        /// <summary>
        /// Top-level reply of the code search. Data binds from a data key through case-insensitive
        /// matching, and resultCd stays a string that the caller parses with int.Parse.
        /// </summary>
        public class ParentResponse
        {
            public string resultCd { get; set; }
            public string resultMsg { get; set; }
            public string resultDt { get; set; }
            public Data Data { get; set; }
        }

        /// <summary>
        /// One import item. DclDe is a DateTime, so a value Json.NET cannot convert makes the whole
        /// deserialization throw. TotWt, NetWt and InvcFcurAmt are doubles that the caller casts to
        /// decimal.
        /// </summary>
        public class Product
        {
            public string TaskCd { get; set; }
            public DateTime DclDe { get; set; }
            public int ItemSeq { get; set; }
            public string DclNo { get; set; }
            public string HsCd { get; set; }
            public string ItemNm { get; set; }
            public string ImptItemsttsCd { get; set; }
            public string OrgnNatCd { get; set; }
            public string ExptNatCd { get; set; }
            public int Pkg { get; set; }
            public string PkgUnitCd { get; set; }
            public int Qty { get; set; }
            public string QtyUnitCd { get; set; }
            public double TotWt { get; set; }
            public double NetWt { get; set; }
            public string SpplrNm { get; set; }
            public string AgntNm { get; set; }
            public double InvcFcurAmt { get; set; }
            public string InvcFcurCd { get; set; }
            public double InvcFcurExcrt { get; set; }
        }

        public class ProductData
        {
            public List<Product> itemList { get; set; }
        }

        /// <summary>
        /// Reply of the import item search. data may be missing, which the caller checks before
        /// reading itemList.
        /// </summary>
        public class ProductResponse
        {
            public string resultCd { get; set; }
            public string resultMsg { get; set; }
            public string resultDt { get; set; }
            public ProductData data { get; set; }
        }

        /// <summary>
        /// Its PascalCase property names still bind to camelCase keys such as resultCd and data
        /// through Json.NET's case-insensitive matching.
        /// </summary>
        public class ApiResponse
        {
            public string ResultCd { get; set; }
            public string ResultMsg { get; set; }
            public string ResultDt { get; set; }
            public PurchasesData Data { get; set; }
        }

        public class PurchasesData
        {
            public List<Sale> SaleList { get; set; }
        }

        /// <summary>
        /// SpplrInvcNo and TotItemCnt are ints, CfmDt is a non-nullable DateTime and StockRlsDt a
        /// nullable one. A reply value that does not convert to these types, such as a null CfmDt,
        /// makes the whole response fail to deserialize.
        /// </summary>
        public class Sale
        {
            public string SpplrTin { get; set; }
            public string SpplrNm { get; set; }
            public string SpplrBhfId { get; set; }
            public int SpplrInvcNo { get; set; }
            public string RcptTyCd { get; set; }
            public string PmtTyCd { get; set; }
            public DateTime CfmDt { get; set; }
            public string SalesDt { get; set; }
            public DateTime? StockRlsDt { get; set; }
            public int TotItemCnt { get; set; }
            public decimal TaxblAmtA { get; set; }
            public decimal TaxblAmtB { get; set; }
            public decimal TaxblAmtC { get; set; }
            public decimal TaxblAmtD { get; set; }
            public decimal TaxRtA { get; set; }
            public decimal TaxRtB { get; set; }
            public decimal TaxRtC { get; set; }
            public decimal TaxRtD { get; set; }
            public decimal TaxAmtA { get; set; }
            public decimal TaxAmtB { get; set; }
            public decimal TaxAmtC { get; set; }
            public decimal TaxAmtD { get; set; }
            public decimal TotTaxblAmt { get; set; }
            public decimal TotTaxAmt { get; set; }
            public decimal TotAmt { get; set; }
            public string Remark { get; set; }
            public List<Item> ItemList { get; set; }
        }

        /// <summary>
        /// Money and rate fields are decimals here, and the purchase search casts several of them
        /// to long, dropping their fractional part.
        /// </summary>
        public class Item
        {
            public int ItemSeq { get; set; }
            public string ItemCd { get; set; }
            public string ItemClsCd { get; set; }
            public string ItemNm { get; set; }
            public string Bcd { get; set; }
            public string PkgUnitCd { get; set; }
            public int Pkg { get; set; }
            public string QtyUnitCd { get; set; }
            public int Qty { get; set; }
            public decimal Prc { get; set; }
            public decimal SplyAmt { get; set; }
            public decimal DcRt { get; set; }
            public decimal DcAmt { get; set; }
            public string TaxTyCd { get; set; }
            public decimal TaxblAmt { get; set; }
            public decimal TaxAmt { get; set; }
            public decimal TotAmt { get; set; }
        }
        #endregion V2

        /// <summary>
        /// Private to TimsESDInterface. The signing methods set CreditNote for a positive credit
        /// note id or any write-off, and use it only to decide whether positive or negative
        /// transactions are kept as lines.
        /// </summary>
        private enum TransactionType
        {
            Invoice = 0,
            CreditNote = 1
        }
    }
}
