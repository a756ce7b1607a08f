/*
 * Groups what a venue upload needs: a general contact name, payment types, room rate policy
 * setups, a channel property and a flag choosing whether to upload. Copying the struct still
 * shares its lists and property object.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct BDCUploadStruct
    {
        public int VenueID { get; set; }
        public string GeneralFirstname { get; set; }
        public string GeneralLastname { get; set; }
        public List<string> PaymentTypes { get; set; }
        public List<OnlineRoomTypeModel.PolicySetup> RoomTypeRateSetup { get; set; }
        public bool UploadInfoToBookingCom { get; set; }
        public OnlineChannelPropertyModel ChannelProperty { get; set; }
    }
}
