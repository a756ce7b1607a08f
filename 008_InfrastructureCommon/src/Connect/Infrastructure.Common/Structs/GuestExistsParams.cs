/*
 * Inputs for checking whether a guest exists: a CRS contact ID, name, surname and two email
 * addresses.
 */
namespace Infrastructure.Common.Structs
{
    public struct GuestExistsParams
    {
        public int CRSContactID { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string ChannelEmail { get; set; }
        public string Email { get; set; }
    }
}
