namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Rounding Options to be used
    /// </summary>
    public enum RoundOption
    {
        /// <summary>
        /// Don't round the value
        /// </summary>
        None = 0,
        /// <summary>
        /// Round to nearest whole
        /// </summary>
        Whole = 1,
        /// <summary>
        /// Round to nearest 10th
        /// </summary>
        Tenth = 10,
        // the rounding names of the cache's RoundToNearest: none, to the whole and to the tenth
        NoRounding = None,
        RoundTo1 = Whole,
        RoundTo10 = Tenth,
    }
}
