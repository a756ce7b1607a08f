namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The Type of Return that is to be performed
    /// </summary>
    public enum ReturnedTypes
    {
        /// <summary>
        /// Return not returned
        /// </summary>
        None = 0,
        /// <summary>
        /// Returns Empty Bottles
        /// </summary>
        Empties = 1,
        /// <summary>
        /// Returns Full Bottles (includes Credit Note)
        /// </summary>
        Returns = 2
    }
}
