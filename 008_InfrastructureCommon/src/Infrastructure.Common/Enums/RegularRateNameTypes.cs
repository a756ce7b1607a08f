namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Rate names with a fixed ID
    /// </summary>
    public enum RegularRateNameTypes
    {
        CustomRate = 1,
    }
}
