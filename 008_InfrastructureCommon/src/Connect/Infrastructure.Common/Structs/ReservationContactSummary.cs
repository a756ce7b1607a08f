/*
 * A reservation contact paired with its decimal balance; ReservationSummaryFormData holds a list
 * of these as Contacts.
 */
using Infrastructure.Common.Models;
using System.ComponentModel.DataAnnotations;

namespace Infrastructure.Common.Structs
{
    public struct ReservationContactSummary
    {
        public SdlContactModel Contact { get; set; }
        public decimal Balance { get; set; }
    }
}
