/*
 * Records one receipt amount against a transaction, reservation or account for a venue; its IDs
 * start at -1 and its creation date at the value Methods.GetCurrentDate returns when the object is
 * built.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class SdhReceiptsModel
    {
        public int ReceiptID { get; set; } = -1;
        public int TransactionID { get; set; } = -1;
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        public int UserID { get; set; } = -1;
        [Required]public int VenueID { get; set; } = -1;
        public string Comments { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public int ResID { get; set; } = -1;
        public int AccID { get; set; } = -1;

        public bool Saved { get; set; }

        public SdhReceiptsModel()
        {
        }

        /// <summary>
        /// Sets only VenueID, and every other field keeps its initializer.
        /// </summary>
        public SdhReceiptsModel(int pVenueID)
        {
            VenueID = pVenueID;
        }
    }
}
