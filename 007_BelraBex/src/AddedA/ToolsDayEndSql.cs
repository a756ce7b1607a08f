using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The day-end list of the tools (month-end routines): the closed day-ends from SdSalesRecon, 30 a page.
    /// </summary>
    public class ToolsDayEndSql
    {
        public async Task<List<DayEndDataTableModel>> loadDayEnds(int pFrom, string pSpecialText)
        {
            return await DayEndAnalysisClass.SpReturnDayEndSummaryAll(pFrom, pSpecialText);
        }
    }
}
