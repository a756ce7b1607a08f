using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSTaxPayerDetails
    {
        public string BuyerRegName { get; set; }
        public string BuyerAddress { get; set; }
        public int BuyerType { get; set; }
    }
}
