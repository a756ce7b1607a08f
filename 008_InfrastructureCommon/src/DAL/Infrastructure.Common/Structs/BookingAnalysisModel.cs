/*
 * BookingAnalysisModel holds the accommodation value, other sales and a count for one
 * BookingAnalysisType. That type is a struct, so it is embedded by value.
 */
namespace Infrastructure.Common.Structs
{
    public class BookingAnalysisModel
    {
        public BookingAnalysisType BookingAnalysisType { get; set; }

        public decimal AccomValue { get; set; }

        public decimal OtherSales { get; set; }

        public int Count { get; set; }
    }

    public struct BookingAnalysisType
    {
        public int ID { get; set; }

        public int TypeID { get; set; }

        public string Name { get; set; }
    }
}
