/*
 * Class pairing a product display name with its prodID.
 */
namespace Infrastructure.Common.Structs
{
    public class LoadRoomsDataTable
    {
        public string ProductDisplayName { get; set; }
        public int prodID { get; set; }
    }
}
