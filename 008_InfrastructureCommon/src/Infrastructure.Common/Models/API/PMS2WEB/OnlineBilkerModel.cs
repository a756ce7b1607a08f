/*
 * Holds one bilker record for a contact at a venue: case number, offence, category, up to five
 * aliases, names, ID and passport numbers and two photos.
 */
using System;
using System.Drawing;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineBilkerModel
    {
        public int BilkerID { get; set; }
        public int Row_ContactID { get; set; }
        public int VenueID { get; set; }
        /// <summary>
        /// Bitmap implements IDisposable and holds image memory until disposed, so whoever sets
        /// these photos decides when they are released.
        /// </summary>
        public Bitmap Photo1 { get; set; }
        public Bitmap Photo2 { get; set; }
        public DateTime DateCreated { get; set; }
        public string CaseNumber { get; set; }
        public string Offence { get; set; }
        public string Category { get; set; }
        public string Alias1 { get; set; }
        public string Alias2 { get; set; }
        public string Alias3 { get; set; }
        public string Alias4 { get; set; }
        public string Alias5 { get; set; }
        public string VenueName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string IDNumber { get; set; }
        public string PassPortNumber { get; set; }
        public bool Saved { get; set; }
    }
}
