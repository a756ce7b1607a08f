using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// struct for Lordalia integration posting.
    /// does not match the stored procedure exactly.  See the DBNotes for DLL related procedures.
    /// </summary>

    public struct LordaliaPostingsStruct
    {
        public int PosTabID { get; set; }
        public int ExternalReservationID { get; set; }
        public int ExternalResContID { get; set; }
        public int ExternalResAccID { get; set; }
        public string Name { get; set; }
        public int ReservationID { get; set; }
        public string AccNumber { get; set; }
        public bool DoInvoice { get; set; }

        /// <summary>
        /// listing of swapped transaction hotels
        /// key = exitingID
        /// value = new TransID
        /// </summary>
        public Dictionary<int, int> SwappedTransactions { get; set; }
    }
}
