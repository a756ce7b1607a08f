/*
 * A POS delivery recipient's contact details, flags and last order date, held as plain settable
 * properties.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The contact a POS delivery goes to
    /// </summary>
    public class DeliveryContact
    {
        /// <summary>
        /// ContactID defaults to -1 rather than 0, so a new instance carries -1 until a caller sets
        /// an ID.
        /// </summary>
        public int ContactID { get; set; } = -1;
        public int TitleID { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CellNo { get; set; }
        public string TelNo { get; set; }
        public string Email { get; set; }
        public string StreetAddress { get; set; }
        public string AddressProv { get; set; }
        public string AddressCity { get; set; }
        public int AddressCntryID { get; set; }
        public string AddressCntry { get; set; }
        public string AddresseCode { get; set; }
        public bool BlackListed { get; set; }
        public bool PersonalAuth { get; set; }
        /// <summary>
        /// PreviousOrder is a non-nullable DateTime, so when never set it holds DateTime.MinValue.
        /// </summary>
        public DateTime PreviousOrder { get; set; }
    }
}
