/*
 * Pairs a status ID and name with a count of records.
 */
namespace Infrastructure.Common.Structs
{
    public struct ArrivalsDeparturesStruct
    {
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public int Count { get; set; }
    }
}
