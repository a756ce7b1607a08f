using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>The reservation forms' account sums (018 LoadReservationTransFormData).</summary>
    public static partial class SdhAccount
    {
        /// <summary>The debtor balance of the agent and the other account together (each account once).</summary>
        public static async Task<decimal> CalcCombinedBalance(int pAgentID, int pOtherAccID)
        {
            return await Task.Run(() =>
            {
                decimal balance = pAgentID > 0 ? SdhDebtor.GetDebtorAgeingDebtorBalance(pAgentID) : decimal.Zero;
                if (pOtherAccID > 0 && pOtherAccID != pAgentID)
                {
                    balance += SdhDebtor.GetDebtorAgeingDebtorBalance(pOtherAccID);
                }
                return balance;
            });
        }
    }
}
