/*
 * Gathers contact search filters into one value-type record with no logic; flags travel alongside
 * the date range, contact model and IDs, and nothing here links a flag to the fields it governs.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// struct of search options for contacts
    /// </summary>
    public struct ContactsSearchOptions
    {
        /// <summary>
        /// A default instance leaves this list null, not empty.
        /// </summary>
        public List<ContactTypeConsts> ContactTypes { get; set; }
        public int ContactText1ID { get; set; }
        public int ContactText2ID { get; set; }
        public int ClassID { get; set; }
        public int InstanceID { get; set; }
        public bool OnlyBlackListedContacts { get; set; }
        public bool UseAddress { get; set; }
        public SdlContactModel Contact { get; set; }
        public bool UseReservationDates { get; set; }
        public bool UseArrivalDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
