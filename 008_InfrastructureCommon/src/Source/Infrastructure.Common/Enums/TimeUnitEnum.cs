namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Lordalia Service Units of Value
    /// </summary>
    public enum TimeUnitEnum
    {
        /// <summary>
        /// Pricing Rate amount can be distributed per day within the Work Order time given
        /// </summary>
        Day = 0

    }
}
