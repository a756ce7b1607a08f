/*
 * Gathers property data in one value: channel property, restaurant, room types, room rate setups
 * and fee policies. All start null, and copying the struct still shares the lists and objects.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct PropertyInfoStruct
    {
        public OnlineChannelPropertyModel ChannelProperty { get; set; }
        public SdlRestaurantModel Restaurant { get; set; }
        public List<OnlineRoomTypeModel> Rooms { get; set; }
        public List<OnlineRoomTypeModel.PolicySetup> RoomRateSetups { get; set; }
        public List<SdlFeePoliciesModel> FeePolicies { get; set; }
    }
}
