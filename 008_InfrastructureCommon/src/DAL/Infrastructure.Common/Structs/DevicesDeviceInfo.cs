/*
 * Value type holding a device's MAC address string and an integer app type.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct DevicesDeviceInfo
    {
        public string MacAddress { get; set; }
        public int AppType { get; set; }
    }
}
