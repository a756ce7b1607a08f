/*
 * Values for moving a group reservation: availability rows per product type, a model with an
 * overall Avail flag and the row list, and a response with success, message and header.
 */
namespace Infrastructure.Common.Structs
{
    public struct MoveGroupResTable
    {
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public int Available { get; set; }
        public int Qty { get; set; }
    }

    public struct MoveGroupResModel
    {
        public bool Avail { get; set; }
        public System.Collections.Generic.List<MoveGroupResTable> TableInfo { get; set; }
    }

    public struct moveGroupResResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public string messageHeader { get; set; }
    }

}
