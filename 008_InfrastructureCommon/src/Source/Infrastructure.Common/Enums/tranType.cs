namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Transaction Types
    /// </summary>
    public enum tranType
    {
        charges = 0,
        levies = 1,
        payments = 2,
        expenses = 3,
        forex = 4,
        alteredtransactions = 5,
        totalgratuities = 6,
        totalpayments = 7,
        totalalteredtransactions = 8,
        
        totalsales = 9, 
        totalexpenses = 10
    }
}
