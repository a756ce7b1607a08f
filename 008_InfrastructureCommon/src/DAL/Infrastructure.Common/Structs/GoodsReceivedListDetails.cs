/*
 * Value type for one row of a goods-received listing: order and invoice numbers, account, invoice
 * amount, receiving user, return state, storage area and dates.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct GoodsReceivedListDetails
    {
        public string OrderNumber { get; set; }

        public DateTime DateReceived { get; set; }

        public int AccountID { get; set; }

        public string AccountName { get; set; }

        public string InvoiceNumber { get; set; }

        public decimal InvoiceAmount { get; set; }

        public int UserID { get; set; }

        public string UserName { get; set; }

        public bool IsReturned { get; set; }

        public int CreditNoteID { get; set; }

        /// <summary>
        /// A default instance holds DateTime.MinValue here, as it does in the other DateTime
        /// fields.
        /// </summary>
        public DateTime ESDDatePosted { get; set; }

        public bool ESDStockUpdated { get; set; }

        public DateTime DateCreated { get; set; }

        public string StorageArea { get; set; }
    }
}
