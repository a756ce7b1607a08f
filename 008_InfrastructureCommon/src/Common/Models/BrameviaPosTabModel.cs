/*
 * Holds the state of a point-of-sale tab: totals, open and closed details, buyer tax fields, links
 * to external reservations and accounts, and currency. No property has an initialiser, so a new
 * tab starts with zero IDs and amounts, null strings and lists, false flags and DateTime.MinValue
 * dates. Clone gives a shallow copy of all of it.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhPosTabModel
    {
        public int ClosedMealCategoryTimeID { get; set; }
        public decimal Total { get; set; }
        public int Closed_UserID { get; set; }
        public DateTime Closed_Date { get; set; }
        public DateTime DateCreated { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public int PosTabID { get; set; }
        public int UserID { get; set; }
        public string Name { get; set; }
        public string OpenTerminalID { get; set; }
        /// <summary>
        /// Both index lists start null and are shared with any copy made by Clone.
        /// </summary>
        public List<int> Rooms { get; set; }
        public List <int> SeparatorIndexes { get; set; }
        public bool Closed { get; set; }
        public bool IsDeleted { get; set; }
        public int Covers { get; set; }
        public int DocketPrintCount { get; set; }
        public int HeldByUserID { get; set; }
        public int TableTypeID { get; set; }
        public int ExternalReservationID { get; set; }
        public int ExternalResContactID { get; set; }
        public int ExternalResAccountID { get; set; }
        public int ExternalAccountID { get; set; }
        public string TakeOutContactDetails { get; set; }
        public int OnlineOrderID { get; set; }
        public string UserDisplayName { get; set; }
        public string ClosedUserDisplayName { get; set; }
        public bool PlateControlled { get; set; }
        public string BuyerLPONumber { get; set; }
        public string BuyerTPIN { get; set; }
        public int BuyerTPINSource { get; set; }
        public string BuyerRegName { get; set; }
        public string BuyerTaxAccName { get; set; }
        public string BuyerAddress { get; set; }
        public int BuyerType { get; set; }
        public int BuyerInvoiceType { get; set; }
        public string BuyerProjectName { get; set; }
        public string BuyerCertificateNumber { get; set; }
        public int CNOrigPosTabID { get; set; }
        public bool PostFailed { get; set; }
        public DateTime PosSyncedDate { get; set; }
        public bool Saved { get; set; }
        public int StandalonePosTabID { get; set; }
        public bool IsLockedByPaymentProcess { get; set; }
        public int CurrencyNumber { get; set; }
        public decimal CurrencyRate { get; set; }
        public DateTime CurrencyDateTime { get; set; }


        /// <summary>
        /// Returns a shallow copy made with MemberwiseClone. Numbers, dates, flags and string
        /// references are copied as they stand, so the copy keeps the same PosTabID. Rooms and
        /// SeparatorIndexes still point at the same lists, so adding to or removing from either
        /// list through the clone also changes the original. Give the clone new lists before
        /// editing them if the original must stay as it was.
        /// </summary>
        public SdhPosTabModel Clone()
        {
            return (SdhPosTabModel)this.MemberwiseClone();
        }
    }
}
