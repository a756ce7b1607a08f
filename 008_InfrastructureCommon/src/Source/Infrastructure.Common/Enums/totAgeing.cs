namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Ageing Categories
    /// </summary>
    public enum totAgeing
    {
        current = 0,
        days7 = 1,
        days30 = 2,
        days60 = 3,
        days90 = 4,
        days120 = 5,
        balance = 6
    }
}
