/*
 * Small carrier types for POS exchanges: remote POS host settings and a product price with its
 * rate type. Others hold the outcome of saving a posted table, string data with a batch number,
 * and stock close list entries. There are also records of undesirable persons with offence
 * details, and counts of checked-out and active-out reservations. All but the last are structs and
 * copy on assignment, while CheckedOutPastReservationsModel is a class.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    #region using
    using System;
    using Infrastructure.Common;
    #endregion using

    public struct POSRemoteRes
    {
        public string RemotePOSHostedURL { get; set; }
        public bool PostCasualSales { get; set; }
        public int RemotePOSHostedVenueID { get; set; }
    }
    public struct POSProductPrice
    {
        public int ProductID { get; set; }
        public decimal Price { get; set; }
        public RateTypeConsts RateType { get; set; }
    }
    public struct PostedTableResponse
    {
        /// <summary>
        /// A default instance reads as not saved with a null error message.
        /// </summary>
        public bool Saved { get; set; }
        public string ErrorMessage { get; set; }
    }
    public struct RemotePostedData
    {
        public string StringData { get; set; }
        public string UniqueBatchNumber { get; set; }
    }
    public struct StockCloseListItem
    {
        public int ClosingStockListID { get; set; }
        public DateTime CloseDate { get; set; }
        public int CreatedUserID { get; set; }
        public string CreatedUser { get; set; }
    }
    public struct UndesirablesModel
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public int CountryID { get; set; }
        public string NationalityName { get; set; }
        public string IdentityNo { get; set; }
        public string PassportNo { get; set; }
        public int OffensiveCatID { get; set; }
        public string OffensiveCatName { get; set; }
        public string CaseNumber { get; set; }
        public string OffenceDescription { get; set; }
    }
    public class CheckedOutPastReservationsModel
    {
        public int CheckedOut { get; set; }
        public int ActiveOut { get; set; }
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool Saved { get; set; }
    }
}
