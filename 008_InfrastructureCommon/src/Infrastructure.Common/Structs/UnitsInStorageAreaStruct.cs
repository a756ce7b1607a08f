/*
 * A class despite its name, pairing a storage area id with units on hand.
 */
namespace Infrastructure.Common.Structs
{
    public class UnitsInStorageAreaStruct
    {
        public int StorageAreaID { get; set; }
        public decimal UnitsOnHand { get; set; }
    }
}
