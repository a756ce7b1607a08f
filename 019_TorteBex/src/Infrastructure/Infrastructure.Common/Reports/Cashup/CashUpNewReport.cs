using Infrastructure.Common.Models;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.Cashup
{
    public partial class CashUpNewReport
    {
    }
}
