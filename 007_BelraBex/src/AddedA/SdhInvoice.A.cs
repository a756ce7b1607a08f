using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhInvoice
    {
        /// <summary>
        /// The active invoice on the reservation: the guest's invoice, else the account's; -1 when it has none.
        /// </summary>
        public static async Task<int> GetInvoiceIDOnReservation(int pResID)
        {
            int invoiceID = await GetInvoiceIDOnReservation(pResID, false);
            return invoiceID > 0 ? invoiceID : await GetInvoiceIDOnReservation(pResID, true);
        }
    }
}
