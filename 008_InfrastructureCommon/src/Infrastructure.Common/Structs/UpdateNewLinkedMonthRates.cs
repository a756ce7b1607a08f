using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct UpdateNewLinkedMonthRates
    {
        public List<int> pProductTypeIDs { get; set; }
        public SdhRateNameModel pLinkedRateName { get; set; }
    }
}
