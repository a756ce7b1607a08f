/*
 * Pairs a supplier id with the id of one supplier contact.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSupplierDetails
    {
        public int SupplierContactID { get; set; }
        public int SupplierID { get; set; }
    }
}
