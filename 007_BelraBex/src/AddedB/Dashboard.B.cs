using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class Dashboard
    {
        /// <summary>
        /// The grand-total column of the reservations summary (read as column 2 after the status and count): the
        /// reservations' outstanding balance, guest plus company (SdReservations.BalanceGuest/BalanceCompany).
        /// pStatus is the group the select counts; the sum is the same for each.
        /// </summary>
        private static string eja(ReservationStatusConsts pStatus)
        {
            return ",ISNULL(SUM(ISNULL(R.BalanceGuest,0)+ISNULL(R.BalanceCompany,0)),0) AS GrandTotal";
        }
    }
}
