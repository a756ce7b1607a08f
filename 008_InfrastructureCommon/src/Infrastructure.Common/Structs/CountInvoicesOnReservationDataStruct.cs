/*
 * Two invoice counts for a reservation: guest invoices and account invoices.
 */
namespace Infrastructure.Common.Structs
{
    public struct CountInvoicesOnReservationDataStruct
    {
        public int GuestInvoices { get; set; }
        public int AccInvoices { get; set; }
    }
}
