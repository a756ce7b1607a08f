/*
 * Links a venue to an environment region and type by integer IDs, with a Saved flag.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct VenueEnvironmentStruct
    {
        public int VenueID { get; set; }
        public int EnvRegionID { get; set; }
        public int EnvTypeID { get; set; }
        public bool Saved { get; set; }
    }
}
