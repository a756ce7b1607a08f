using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// What the POS terminals are set up with
    /// </summary>
    public static class TerminalSetup
    {
        /// <summary>
        /// The tenders (payment types) the terminals take for the revenue they capture in-house: only the active ones
        /// (pActiveOnly) and only those selectable on the POS (pPosSelectableOnly)
        /// </summary>
        public static List<SdlPaymentTypeModel> LoadTransactionRevTendersInHouse(bool pActiveOnly, bool pPosSelectableOnly)
        {
            return SdlPaymentType.LoadAll().Result
                .Where(PT => (!pActiveOnly || PT.IsActive) && (!pPosSelectableOnly || PT.PosSelectable))
                .ToList();
        }
    }
}
