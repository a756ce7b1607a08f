using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct RoomTypeImageStruct
    {
        public int ProductTypeID { get; set; }
        public SdlImageModel Image1 { get; set; }
        public SdlImageModel Image2 { get; set; }
        public SdlImageModel Image3 { get; set; }
        public SdlImageModel Image4 { get; set; }
    }
}
