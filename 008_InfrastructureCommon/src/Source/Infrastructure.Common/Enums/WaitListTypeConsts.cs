namespace Infrastructure.Common.Enums
{
    public enum WaitListTypeConsts
    {
        /// <summary>
        /// Waitlist Type
        /// </summary>
        Waitlist = 0,
        /// <summary>
        /// Quote Type
        /// </summary>
        Quote = 1,
        /// <summary>
        /// cancellation Type
        /// </summary>
        Cancellation = 2,
        /// <summary>
        /// None
        /// </summary>
        None = 3
    }
}
