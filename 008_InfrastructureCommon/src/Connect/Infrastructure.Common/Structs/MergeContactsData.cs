/*
 * Contact details used in a contact merge: ID, first and last names, ID number, home phone and
 * address.
 */
namespace Infrastructure.Common.Structs
{
    public struct MergeContactsData
    {
        public int ContactID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string IDNo { get; set; }
        public string TelNumberHome { get; set; }
        public string Address { get; set; }
    }
}
