/*
 * Holds one quote row for listing, combining quote, account, contact, stay dates and conversion
 * details in a value type with no behavior.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct SdhQuotesList
    {
        public int QuoteID { get; set; }
        public string GroupName { get; set; }
        public string Title { get; set; }
        public int OtherAccID { get; set; }
        public string AccountName { get; set; }
        public string AccountContactName { get; set; }
        public string ContactName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string Remarks { get; set; }
        public bool IsActive { get; set; }
        public int UserID { get; set; }
        public int ContactID { get; set; }
        public bool IsConverted { get; set; }
        public int Folio { get; set; }
        public string ConvertedBy { get; set; }
        /// <summary>
        /// Nothing here sets ConvertedBy or ConvertedDate, so when they are left unassigned they
        /// stay null and DateTime.MinValue, whatever IsConverted says.
        /// </summary>
        public DateTime ConvertedDate { get; set; }
    }
}
