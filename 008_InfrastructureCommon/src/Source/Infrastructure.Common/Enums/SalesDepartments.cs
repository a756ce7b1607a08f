namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The departments eg Conference, Web etc.
    /// </summary>
    public enum SalesDepartments
    {
        Conference = 2,
        OwnWebsite = 3,
        Restaurant = 4,
        HouseKeeping = 5,
        Accommodation = 6
    }
}
