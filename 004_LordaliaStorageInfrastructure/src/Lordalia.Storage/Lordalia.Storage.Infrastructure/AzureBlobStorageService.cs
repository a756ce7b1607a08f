/*
 * Stores, reads and deletes files in Azure Blob Storage. Each category maps to a container named
 * in StorageOptions, and each location maps to a blob named "{VenueID}/{Key}" inside that
 * container. The write paths create the container on demand and overwrite any existing blob. The
 * read and delete paths tolerate a missing blob by returning null or doing nothing.
 * DeleteExpiredAsync scans a whole category container and removes blobs by their last-modified
 * time.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Lordalia.Storage.Application.Contracts;
using Lordalia.Storage.Domain;


namespace Lordalia.Storage.Infrastructure;

public sealed class AzureBlobStorageService : IFileStorageService
{
    private readonly BlobServiceClient _blobServiceClient;
    private readonly StorageOptions     _options;

    public AzureBlobStorageService(BlobServiceClient pBlobServiceClient, StorageOptions pOptions)
    { _blobServiceClient = pBlobServiceClient; _options = pOptions; }

    /// <summary>
    /// Indexes Categories directly, so a category with no configured entry makes the dictionary
    /// throw KeyNotFoundException.
    /// </summary>
    private BlobContainerClient getContainerClient(StorageCategory pCategory)
    {
        string lContainer = _options.Categories[pCategory].BlobContainer;
        return _blobServiceClient.GetBlobContainerClient(lContainer);
    }

    private BlobClient getBlobClient(StorageLocation pLocation)
    {
        BlobContainerClient lContainer = getContainerClient(pLocation.Category);
        // The venue ID prefixes the blob name, so venue 42 with key "a.pdf" gives the blob
        // "42/a.pdf".
        return lContainer.GetBlobClient($"{pLocation.VenueID}/{pLocation.Key}");
    }

    public async Task SaveAsync(StorageLocation pLocation, Stream pContent, CancellationToken pCancellationToken = default)
    {
        BlobContainerClient lContainer = getContainerClient(pLocation.Category);
        // The container is created here, so the first save in a category does not depend on the
        // container already existing.
        await lContainer.CreateIfNotExistsAsync(cancellationToken: pCancellationToken);
        BlobClient lBlob = lContainer.GetBlobClient($"{pLocation.VenueID}/{pLocation.Key}");
        // With overwrite: true, a save to an existing name replaces that blob instead of failing.
        await lBlob.UploadAsync(pContent, overwrite: true, cancellationToken: pCancellationToken);
    }

    public async Task<Stream> OpenWriteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
    {
        BlobContainerClient lContainer = getContainerClient(pLocation.Category);
        await lContainer.CreateIfNotExistsAsync(cancellationToken: pCancellationToken);
        BlobClient lBlob = lContainer.GetBlobClient($"{pLocation.VenueID}/{pLocation.Key}");
        // The caller owns the returned write stream and should dispose it when finished.
        return await lBlob.OpenWriteAsync(overwrite: true, cancellationToken: pCancellationToken);
    }

    public async Task<Stream?> OpenReadAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
    {
        BlobClient lBlob = getBlobClient(pLocation);
        // Uses two round trips, an existence check and then the open, so that a missing blob
        // yields null instead of an exception.
        if(!await lBlob.ExistsAsync(pCancellationToken)) { return null; }
        return await lBlob.OpenReadAsync(cancellationToken: pCancellationToken);
    }

    public async Task<bool> ExistsAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
    {
        BlobClient lBlob = getBlobClient(pLocation);
        return await lBlob.ExistsAsync(pCancellationToken);
    }

    public async Task DeleteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
    {
        BlobClient lBlob = getBlobClient(pLocation);
        await lBlob.DeleteIfExistsAsync(cancellationToken: pCancellationToken);
    }

    public async Task DeleteExpiredAsync(StorageCategory pCategory, TimeSpan pOlderThan, CancellationToken pCancellationToken = default)
    {
        BlobContainerClient lContainer = getContainerClient(pCategory);
        if(!await lContainer.ExistsAsync(pCancellationToken)) { return; }
        // For example, pOlderThan of one hour at 12:00 UTC gives a cutoff of 11:00, and only blobs
        // last modified before 11:00 are deleted.
        DateTimeOffset lCutoff = DateTimeOffset.UtcNow.Subtract(pOlderThan);

        // Lists every blob in the container with no prefix, so the scan covers all venues in the
        // category.
        await foreach(BlobItem lItem in lContainer.GetBlobsAsync(cancellationToken: pCancellationToken))
        {
            // Blobs with no LastModified value are skipped, and DeleteBlobIfExists does not fail
            // if the blob was already removed.
            if(lItem.Properties.LastModified.HasValue && lItem.Properties.LastModified.Value < lCutoff)
            { await lContainer.DeleteBlobIfExistsAsync(lItem.Name, cancellationToken: pCancellationToken); }
        }
    }
}
