/*
 * Reports whether a table is closed and which user holds it.
 */
namespace Infrastructure.Common.Structs
{
    public struct TableCloseStatusStruct
    {
        public bool Closed { get; set; }

        public string HeldByUser { get; set; }
    }
}
