/*
 * Holds one budget amount for a year, a month and a type ID with its name; YearVal is a short,
 * while MonthVal is an int.
 */
namespace Infrastructure.Common.Models
{
    public class SdhBudgetModel
    {
        public int BudgetID { get; set; }

        public short YearVal { get; set; }

        public int TypeID { get; set; }

        public string TypeName { get; set; } = string.Empty;

        public int MonthVal { get; set; }

        public decimal Amount { get; set; }

        public bool Saved { get; set; }
    }
}
