/*
 * Carries email request data for a venue, covering either an invoice or another document, along
 * with the details of a channel reservation cancellation. The two email structs share venue,
 * sender, recipient, reservation id, body and the two environment flags. One adds invoice fields;
 * the other adds document id, document name and user name.
 */
namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct PMSEmailStruct
    {
        public string pVenueName { get; set; }
        public string pFrom { get; set; }
        public string pTo { get; set; }
        public string pRowReservationID { get; set; }
        public string pInvoiceID { get; set; }
        public string pOnAccount { get; set; }
        public bool pIsInvoice { get; set; }
        public string pEmailBody { get; set; }

        public bool pIsDevelopment { get; set; }
        public bool pIsDebug { get; set; }
    }

    public struct PMSCustomEmailStruct
    {
        public string pVenueName { get; set; }
        public string pFrom { get; set; }
        public string pTo { get; set; }
        public string pRowReservationID { get; set; }
        public string pDocID { get; set; }
        public string pDocName { get; set; }
    
        public string pUserName { get; set; }
        public string pEmailBody { get; set; }

        public bool pIsDevelopment { get; set; }
        public bool pIsDebug { get; set; }
    }

    /// <summary>
    /// A class rather than a struct, so a passed instance is shared; its int ids read as 0 when not
    /// set.
    /// </summary>
    public class CancelChannelRes
    {
        public int ChannelID { get; set; }
        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }
        public string WebResNumber { get; set; }
        public string CancelReason { get; set; }
        public string CancelSubReason { get; set; }
        public string MessageToGuest { get; set; }
        public string MessageToChannel { get; set; }
        public int ReservationID { get; set; }
    }
}
