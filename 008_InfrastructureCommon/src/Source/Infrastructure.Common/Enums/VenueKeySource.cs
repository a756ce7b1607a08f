namespace Infrastructure.Common.Enums
{
    public enum VenueKeySource
    {
        /// <summary>
        /// Key is read from Web.config/App.config
        /// </summary>
        LocalRegistry = 0,
        /// <summary>
        /// Key is read from Lordalia Cloud
        /// </summary>
        LordaliaCloud = 1
    }
}
