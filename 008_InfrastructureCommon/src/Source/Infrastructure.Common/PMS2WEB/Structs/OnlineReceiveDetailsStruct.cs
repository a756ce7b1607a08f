using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct OnlineReceiveDetailsStruct
    {
        public List<OnlineRoomTypeModel.RoomInfo> RoomInfos; //room details for the venues
        public List<APIVenue> Venues; // venues
    }
}
