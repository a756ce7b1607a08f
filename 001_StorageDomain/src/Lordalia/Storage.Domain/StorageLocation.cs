/*
 * Holds one storage address: a category, a positive venue ID and a non-blank key. The constructor
 * checks these values, so an instance built through it holds valid values, and as a sealed record
 * it compares by these three properties.
 */
using System;

namespace Lordalia.Storage.Domain;

public sealed record StorageLocation
{
    public StorageCategory Category { get; }
    public int VenueID { get; }
    public string Key { get; }

    public StorageLocation(StorageCategory pCategory, int pVenueID, string pKey)
    {
        if (pVenueID <= 0)
        {
            throw new ArgumentException("Scope id required", nameof(pVenueID));
        }
        if (string.IsNullOrWhiteSpace(pKey))
        {
            throw new ArgumentException("Key required", nameof(pKey));
        }
        // Keys containing '/', '\\' or ':' are rejected, so a key such as "a/b" fails here and
        // each key stays one segment.
        if (pKey.IndexOfAny(mInvalidKeyChars) >= 0)
        {
            throw new ArgumentException("Key must not contain path separators", nameof(pKey));
        }
        Category = pCategory;
        VenueID = pVenueID;
        Key = pKey;
    }

    private static readonly char[] mInvalidKeyChars = { '/', '\\', ':' };
}
