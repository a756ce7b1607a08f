/*
 * Per-account summary of four Function totals, each null until assigned; AccountID starts at -1.
 */
namespace Infrastructure.Common.Models
{
    public class SdhDebtorsModel
    {
        public int AccountID { get; set; } = -1;
         public Function InhouseRes { get; set; }
        public Function ProvisionalRes { get; set; }
        public Function ConfirmedRes { get; set; }
        public Function ActiveoutRes { get; set; }

    }
  }
