namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Tax Rate Regions
    /// </summary>
    public enum TaxLabels
    {
        A = 0,
        B = 1,
        C1 = 2,
        C2 = 3,
        C3 = 4,
        D = 5,
        I = 6,
        T = 7
    }
}
