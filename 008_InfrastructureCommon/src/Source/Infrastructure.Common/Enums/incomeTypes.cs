/*
 * Income kinds 0 to 4 named in lowercase, each with a capitalised alias of equal value. Because
 * names share values, ToString on such a value may return either name.
 */
namespace Infrastructure.Common.Enums
{
    public enum incomeTypes
    {
        sales = 0,
        levies = 1,
        expenses = 2,
        reversals = 3,
        payments = 4,
        Sales = sales,
        Levies = levies,
        Expenses = expenses,
        Reversals = reversals,
        Payments = payments,
        // the charges are the sales
        Charges = sales,
    }
}
