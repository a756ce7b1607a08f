/*
 * Value type carrying the data for charging a product to a POS tab: quantity and price, tab and
 * account IDs, product, category and modifier identifiers, rate-rule links, user, storage area,
 * terminal settings, comments and return type.
 */
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct POSProductChargeStruct
    {
        public bool ChargeAsDouble { get; set; }

        public int PosRateRuleID { get; set; }

        public int Qty { get; set; }

        public decimal Price { get; set; }

        public int PosTabID { get; set; }

        public int TableAccountID { get; set; }

        /// <summary>
        /// ModifierList and Trans are lists, so copies of this struct share them, while the
        /// embedded Posterminal struct is copied on each assignment.
        /// </summary>
        public List<ModifierDetailsStruct> ModifierList { get; set; }

        public int ProductID { get; set; }

        public int CategoryID { get; set; }

        public int ModifierID { get; set; }

        public string Barcode { get; set; }

        public int POSRateRuleLinkID { get; set; }

        public int ModifierProdID { get; set; }

        public int ModifierTranID { get; set; }

        public int RoomProductID { get; set; }

        public int ActiveUserID { get; set; }

        public List<SdhTransactionModel> Trans { get; set; }

        public SdhProductModel Product { get; set; }

        public int StorageAreaID { get; set; }

        public Posterminal Terminal { get; set; }

        public string TranComment { get; set; }

        public int SubCategoryID { get; set; }

        public int PosTabTypeID { get; set; }

        public string AddedComment { get; set; }

        public ReturnedTypes ReturnedType { get; set; }

        /// <summary>
        /// A decimal price for the modifier, kept separate from Price.
        /// </summary>
        public decimal ModifierPrice { get; set; }
    }
}
