/*
 * Collects positive reservation IDs touched by an edit; the set absorbs duplicates, and zero or
 * negative IDs are ignored.
 */
using System.Collections.Generic;

namespace BelraBex
{
    public sealed class TransactionEditBatch
    {
        public HashSet<int> AffectedReservationIDs { get; } = new HashSet<int>();

        public void AddAffectedReservation(int pReservationID)
        {
            if (pReservationID <= 0)
            {
                return;
            }
            AffectedReservationIDs.Add(pReservationID);
        }
    }
}
