namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// This Enum list the User Types.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Admin User
        /// </summary>
        Admin = 0,
        /// <summary>
        /// Hotel User on a Venue Account
        /// </summary>
        Venue = 1,
        /// <summary>
        /// Channel Manger or Agent User
        /// </summary>
        Channel = 2,
        /// <summary>
        /// Lordalia Software Integrator User
        /// </summary>
        Integrator = 3,
        LordaliaEmployee = 4,
        ChannelManager = 5,
    }
}
